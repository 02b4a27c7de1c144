// Replacement of the vendor's dorrono.Translation: the message file, plain UTF-8 text with one "<number>TAB<language>TAB<text>" a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using dorrono.Base;
using dorrono.MVVMHelper;

namespace dorrono.Translation
{
    public interface IMSGFile
    {
        bool ShowMSGNumber { get; set; }
        void AddReplacement(string token, string value);
        CultureInfo GetCultureInfo();
        string Translate(int msgCode, string sourceText);
        void ReInitMSGFile(string msgFileName, string language, string language2);
    }

    public class MSGFile : IMSGFile
    {
        private readonly Dictionary<string, string> _replacements = new Dictionary<string, string>();
        private Dictionary<int, string> _texts = new Dictionary<int, string>();
        private Dictionary<int, string> _texts2 = new Dictionary<int, string>();
        private string _language;

        public bool ShowMSGNumber { get; set; }

        public MSGFile(string msgFile, string language)
            : this(msgFile, language, null)
        {
        }

        public MSGFile(string msgFile, string language, string language2)
        {
            ReInitMSGFile(msgFile, language, language2);
        }

        public void ReInitMSGFile(string msgFileName, string language, string language2)
        {
            _language = language;
            _texts = new Dictionary<int, string>();
            _texts2 = new Dictionary<int, string>();

            if (!dorronoLogging.CheckBool(File.Exists(msgFileName), CoderE.General, SeverityE.Error, "MSGFile: message file " + msgFileName.ToStringWithQuotationMarks() + " not found"))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(msgFileName, Encoding.UTF8))
            {
                string[] parts = line.Split(new[] { '\t' }, 3);
                int number;
                if (line.StartsWith("#") || parts.Length < 3 || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    continue;
                }
                if (string.Equals(parts[1], language, StringComparison.OrdinalIgnoreCase) && !_texts.ContainsKey(number))
                {
                    _texts.Add(number, parts[2]);
                }
                else if (string.Equals(parts[1], language2, StringComparison.OrdinalIgnoreCase) && !_texts2.ContainsKey(number))
                {
                    _texts2.Add(number, parts[2]);
                }
            }
        }

        public void AddReplacement(string token, string value)
        {
            _replacements[token] = value;
        }

        public string Translate(int msgCode, string sourceText)
        {
            string text;
            if (!_texts.TryGetValue(msgCode, out text) && !_texts2.TryGetValue(msgCode, out text))
            {
                text = sourceText;
            }

            foreach (KeyValuePair<string, string> replacement in _replacements)
            {
                text = text.Replace(replacement.Key, replacement.Value);
            }

            return ShowMSGNumber ? string.Format(CultureInfo.InvariantCulture, "[{0}] {1}", msgCode, text) : text;
        }

        public CultureInfo GetCultureInfo()
        {
            // The vendor's code for German; .NET names it de/deu.
            string language = string.Equals(_language, "GER", StringComparison.OrdinalIgnoreCase) ? "de" : _language;
            return CultureInfo.GetCultures(CultureTypes.NeutralCultures).Concat(CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                .FirstOrDefault(culture => !string.IsNullOrEmpty(language) && culture != CultureInfo.InvariantCulture &&
                                           (string.Equals(culture.Name, language, StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(culture.ThreeLetterISOLanguageName, language, StringComparison.OrdinalIgnoreCase) ||
                                            string.Equals(culture.ThreeLetterWindowsLanguageName, language, StringComparison.OrdinalIgnoreCase)));
        }
    }

    public static class Translation
    {
        public static string Translate(int msgCode, string text)
        {
            IMSGFile msgFile;
            if (ServiceLocator.TryResolve(out msgFile) && (msgFile != null))
            {
                return msgFile.Translate(msgCode, text);
            }
            return text;
        }
    }
}
