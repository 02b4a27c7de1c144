// Plain stand-ins of the vendor's help, error handling, message box and vartext helpers (WPFFramework.HelperClassen).
using System.Collections.Generic;
using System.Windows;
using dorrono.Base;

namespace WPFFramework.HelperClassen
{
    public interface IErrorHandling
    {
    }

    public class ErrorHandling : IErrorHandling
    {
    }

    public interface IStartHelpMessage
    {
        string HelpID { get; }
    }

    public class StartHelpMessage : IStartHelpMessage
    {
        public string HelpID { get; }
    }

    public class InterfaceHelp
    {
        public void StartHelp(string helpId)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "InterfaceHelp.StartHelp(" + helpId.ToStringWithQuotationMarks() + "): no help available");
        }
    }

    public static class MessageBoxHelper
    {
        public static void RegisterOwner(Window owner)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "MessageBoxHelper.RegisterOwner(" + owner.GetType().Name + ")");
        }
    }
}

namespace WPFFramework.HelperClassen.Administration
{
    public static class VartextXmlHelper
    {
        public static List<string> vartextlist { get; } = new List<string>();

        public static void GetVartextLanguageKeys(string xmlDir, string language)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "VartextXmlHelper.GetVartextLanguageKeys(" + xmlDir.ToStringWithQuotationMarks() + ", " + language.ToStringWithQuotationMarks() + "): no vartext reader, no keys loaded");
        }
    }
}
