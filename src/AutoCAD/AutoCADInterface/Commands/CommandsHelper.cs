/*
 * Static entry point that runs a Commands element-manager call in one step: it builds a fresh
 * Commands instance, gives it the calling ARX name, logs the request and returns the command's
 * integer result.
 */
using dorrono.Base;
using System;
using System.Runtime.InteropServices;

namespace AutoCADInterface
{
    [ComVisible(false)]
    public static class CommandsHelper
    {
        public static int CallElementManager(string callingArxName, ref string itemName, ref EnumShare.FolderItemType itemType, Guid? id = null)
        {
            Commands command = new Commands();
            // Set before CallElementManager so the new command knows its caller when it runs.
            command.SetCallingArxName(callingArxName);
            // A null id is logged as "<null>" so the log line is produced for calls with and
            // without an id.
            string LogMessage = $"static CommandsHelper.CallElementManager(string, ref string, ref FolderItemType, Guid? = null): command.CallElementManager({itemName.ToStringWithQuotationMarks(false)}, {itemType}, {(id != null ? id.Value.ToString() : "<null>")})...";
            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.DEG_JES, dorrono.Base.SeverityE.Info, LogMessage);
            // itemName and itemType are passed on by ref, so any changes the command makes to them
            // reach the original caller.
            return command.CallElementManager(ref itemName, ref itemType, id);
        }
    }
}
