// Plain stand-in of the vendor's IFC writer: one IFCBUILDINGELEMENTPROXY per named node of the JSON tree, in an IFC4 STEP file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using dorrono.Base;
using Newtonsoft.Json.Linq;

namespace IFCInterface
{
    public class Vector3D
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }

    public class IFCInterfaceClass
    {
        private const string Base64Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        public Vector3D Move3D { get; } = new Vector3D();

        public Vector3D Rotation3D { get; } = new Vector3D();

        public IFCInterfaceClass()
        {
        }

        public void CreateIFCandSave(string treeJS, string fileName, string connPath)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "IFCInterfaceClass.CreateIFCandSave(" + fileName.ToStringWithQuotationMarks() + ", connPath " + connPath.ToStringWithQuotationMarks() + " unused)");
            List<string> names = new List<string>();
            CollectNames(JToken.Parse(treeJS), names);

            // Rotation about X, then Y, then Z (degrees): the rotated Z axis and X axis.
            double rx = Rotation3D.X * Math.PI / 180, ry = Rotation3D.Y * Math.PI / 180, rz = Rotation3D.Z * Math.PI / 180;
            double cx = Math.Cos(rx), sx = Math.Sin(rx), cy = Math.Cos(ry), sy = Math.Sin(ry), cz = Math.Cos(rz), sz = Math.Sin(rz);
            string axis = Triple(cz * sy * cx + sz * sx, sz * sy * cx - cz * sx, cy * cx);
            string refDirection = Triple(cz * cy, sz * cy, -sy);

            StringBuilder ifc = new StringBuilder();
            ifc.Append("ISO-10303-21;\n");
            ifc.Append("HEADER;\n");
            ifc.Append("FILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');\n");
            ifc.AppendFormat("FILE_NAME({0},'{1:yyyy-MM-ddTHH:mm:ss}',(''),(''),'IFCInterface','IFCInterface','');\n", Text(Path.GetFileName(fileName)), DateTime.Now);
            ifc.Append("FILE_SCHEMA(('IFC4'));\n");
            ifc.Append("ENDSEC;\n");
            ifc.Append("DATA;\n");
            ifc.Append("#1=IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);\n");
            ifc.Append("#2=IFCUNITASSIGNMENT((#1));\n");
            ifc.AppendFormat("#3=IFCPROJECT('{0}',$,{1},$,$,$,$,$,#2);\n", NewGlobalId(), Text(Path.GetFileNameWithoutExtension(fileName)));
            ifc.AppendFormat("#4=IFCCARTESIANPOINT({0});\n", Triple(Move3D.X, Move3D.Y, Move3D.Z));
            ifc.AppendFormat("#5=IFCDIRECTION({0});\n", axis);
            ifc.AppendFormat("#6=IFCDIRECTION({0});\n", refDirection);
            ifc.Append("#7=IFCAXIS2PLACEMENT3D(#4,#5,#6);\n");
            int id = 8;
            foreach (string name in names)
            {
                ifc.AppendFormat("#{0}=IFCLOCALPLACEMENT($,#7);\n", id);
                ifc.AppendFormat("#{0}=IFCBUILDINGELEMENTPROXY('{1}',$,{2},$,$,#{3},$,$,$);\n", id + 1, NewGlobalId(), Text(name), id);
                id += 2;
            }
            ifc.Append("ENDSEC;\n");
            ifc.Append("END-ISO-10303-21;\n");
            File.WriteAllText(fileName, ifc.ToString(), new UTF8Encoding(false));
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "IFCInterfaceClass.CreateIFCandSave: " + names.Count + " elements written");
        }

        // A JSON object with a "name" (or "Name") property is a node; its children are in its array properties.
        private static void CollectNames(JToken token, List<string> names)
        {
            if (token is JArray array)
            {
                foreach (JToken item in array)
                {
                    CollectNames(item, names);
                }
            }
            else if (token is JObject node)
            {
                JToken name = node["name"] ?? node["Name"];
                if (name != null && name.Type != JTokenType.Null)
                {
                    names.Add(name.ToString());
                }
                foreach (JProperty property in node.Properties())
                {
                    if (property.Value is JArray)
                    {
                        CollectNames(property.Value, names);
                    }
                }
            }
        }

        private static string Triple(double x, double y, double z)
        {
            return "(" + Real(x) + "," + Real(y) + "," + Real(z) + ")";
        }

        private static string Real(double value)
        {
            return (Math.Round(value, 12) + 0.0).ToString("0.0###########", CultureInfo.InvariantCulture);
        }

        // A STEP string: quotes doubled, backslashes doubled, other than printable ASCII as \X2\hhhh\X0\.
        private static string Text(string value)
        {
            StringBuilder text = new StringBuilder("'");
            foreach (char c in value)
            {
                if (c == '\'' || c == '\\')
                {
                    text.Append(c).Append(c);
                }
                else if (c < 32 || c > 126)
                {
                    text.AppendFormat("\\X2\\{0:X4}\\X0\\", (int)c);
                }
                else
                {
                    text.Append(c);
                }
            }
            return text.Append('\'').ToString();
        }

        // The 128 bits of a new Guid as 22 characters of the IFC base64 alphabet (2 bits, then 21 times 6 bits).
        private static string NewGlobalId()
        {
            byte[] bytes = Guid.NewGuid().ToByteArray();
            StringBuilder id = new StringBuilder();
            int bit = 0;
            for (int i = 0; i < 22; i++)
            {
                int value = 0;
                for (int k = 0; k < (i == 0 ? 2 : 6); k++, bit++)
                {
                    value = (value << 1) | ((bytes[bit >> 3] >> (7 - (bit & 7))) & 1);
                }
                id.Append(Base64Chars[value]);
            }
            return id.ToString();
        }
    }
}
