// Plain stand-in of the vendor's variable dialog: it only logs that it was asked for.
using System.Collections.Generic;
using dorrono.Base;
using WPFFramework.HelperClassen;

namespace ElementManagerControl.Dialogs.Variable
{
    public static class VariableController
    {
        public static void ShowDialog(Dictionary<string, object> parameters, Dictionary<string, object> results, IElementManagerCaller caller)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "VariableController.ShowDialog: the variable dialog is a plain stand-in and shows nothing");
        }
    }
}
