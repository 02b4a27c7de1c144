/*
 * Extension and static helpers that read metadata from the current AppDomain's loaded assemblies:
 * the file version of one assembly, a text line for each file-version attribute across all
 * assemblies, a lookup by simple name, and a company-name check. Each method walks the assemblies
 * or their custom attributes on every call, keeping no state between calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace AutoCADInterface
{
    internal static class AssemblyExtensionmethods
    {
        /// <summary>
        /// Returns the file version from AssemblyFileVersionAttribute, or an empty string when the
        /// assembly has none; the loop never breaks, so if several such attributes were returned,
        /// the last one would win.
        /// </summary>
        public static string GetVersion(this Assembly assembly)
        {
            string retvalue = String.Empty;

            foreach (Attribute attribute in assembly.GetCustomAttributes(true))
            {
                if (attribute is AssemblyFileVersionAttribute)
                {
                    retvalue = ((AssemblyFileVersionAttribute)attribute).Version;
                }
            }
            return retvalue;
        }

        public static Collection<string> GetAssemblyInfoList()
        {
            Collection<string> assemblyInfoList = new Collection<string>();
            // Adds one line per AssemblyFileVersionAttribute found, so assemblies without that
            // attribute are left out of the list.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Attribute attribute in assembly.GetCustomAttributes(true))
                {
                    if (attribute is AssemblyFileVersionAttribute)
                    {
                        // The placeholders are out of argument order: {1} takes the location and
                        // {2} the version, so the version still prints second and the location
                        // last.
                        assemblyInfoList.Add(String.Format("AssemblyName: {0}, AssemblyVersion: {2}, AssemblyLocation: {1}", assembly.ManifestModule.Name, assembly.Location, ((AssemblyFileVersionAttribute)attribute).Version));
                    }
                }
            }
            return assemblyInfoList;
        }

        public static Assembly GetAssemblyWithName(string name)
        {
            Assembly retValue = null;
            // A null name returns null at once; no search is made and nothing is logged.
            if (name != null)
            {
                try
                {
                    var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    if (assemblies != null)
                    {
                        retValue = assemblies.FirstOrDefault(item =>
                        {
                            var itemName = item.GetName();
                            // Compares the simple name exactly and case-sensitively, and
                            // FirstOrDefault returns the first match in load order or null when
                            // none matches.
                            return itemName != null && itemName.Name.Equals(name);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during the search is logged here and swallowed, so the caller
                    // gets null.
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.DEG_JES, ex, $"Commands.AssemblyExtensionmethods.GetAssemblyWithName(\"{name}\")");
                }
            }
            return retValue;
        }

        public static bool IsImosAssembly(Assembly assembly)
        {
            bool retValue = false;
            string[] CompanyNameList = {"imos"};

            foreach (Attribute attribute in assembly.GetCustomAttributes(true))
            {
                if (attribute is AssemblyCompanyAttribute)
                {
                    foreach(string companyName in CompanyNameList)
                    {
                        // Case-insensitive substring test, so any company text that contains
                        // "imos" anywhere matches.
                        if (((AssemblyCompanyAttribute)attribute).Company.IndexOf(companyName, StringComparison.CurrentCultureIgnoreCase) > -1)
                        {
                            retValue = true;
                            break;
                        }
                    }
                    // Leaves the outer attribute loop as soon as one company attribute has
                    // matched.
                    if (retValue)
                    {
                        break;
                    }
                }
            }
            return retValue;
        }
    }
}
