// Plain stand-in of the vendor's tool dialogs (WPFFramework.Dialogs.*) and document manager: they only log the call.
using System.Collections.Generic;
using System.Configuration;
using dorrono.Base;
using WPFFramework.HelperClassen;

namespace WPFFramework
{
    public class DocumentManagerController
    {
        public static DocumentManagerController Instance { get; } = new DocumentManagerController();

        public void End()
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "DocumentManagerController.End(): no document manager open");
        }

        public static void Update(Dictionary<string, object> parameters, Dictionary<string, object> results)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "DocumentManagerController.Update(): document manager not available");
        }
    }
}

namespace WPFFramework.Dialogs.PXM
{
    public static class PxmStartDialogController
    {
        public static void ShowDialog(Dictionary<string, object> parameters, Dictionary<string, object> results)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "PxmStartDialogController.ShowDialog(): PXM dialog not available");
        }
    }
}

namespace WPFFramework.Dialogs.AngoloLayoutFormula
{
    public static class AngoloLayoutFormulaController
    {
        public static void ShowDialog(Dictionary<string, object> parameters, Dictionary<string, object> results, IElementManagerCaller caller)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "AngoloLayoutFormulaController.ShowDialog(): layout formula dialog not available");
        }
    }
}

namespace WPFFramework.Dialogs.AngoloDwgCutout
{
    public static class AngoloDwgCutoutController
    {
        public static void ShowDialog(Dictionary<string, object> parameters, Dictionary<string, object> results, IElementManagerCaller caller)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "AngoloDwgCutoutController.ShowDialog(): DWG cutout dialog not available");
        }
    }
}

namespace WPFFramework.Dialogs.ConnectionScan
{
    public static class ConnectionScanController
    {
        public static void ShowDialog(Dictionary<string, object> parameters, Dictionary<string, object> results, string placement, ApplicationSettingsBase settings, IElementManagerCaller caller)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "ConnectionScanController.ShowDialog(): connection scan dialog not available");
        }
    }
}

namespace WPFFramework.Dialogs.JsonPreview
{
    public static class JsonPreviewController
    {
        public static void ShowDialog(Dictionary<string, object> parameters, Dictionary<string, object> results, string placement, ApplicationSettingsBase settings)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "JsonPreviewController.ShowDialog(): JSON preview dialog not available");
        }
    }
}

namespace WPFFramework.Dialogs.Dorrono360
{
    public static class Dorrono360Controller
    {
        public static void ShowDialog(Dictionary<string, object> parameters, Dictionary<string, object> results)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "Dorrono360Controller.ShowDialog(): 360 dialog not available");
        }
    }
}

namespace WPFFramework.Dialogs.ArticleXmlGen
{
    public static class ArticleXmlGenController
    {
        public static void StartArticleXmlGen(Dictionary<string, object> parameters, Dictionary<string, object> results, IElementManagerCaller caller)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "ArticleXmlGenController.StartArticleXmlGen(): article XML generator not available");
        }
    }
}
