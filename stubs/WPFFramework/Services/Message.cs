// Replacement of the vendor's messages between the report windows and their callers (WPFFramework.Services.Message, WpfFramework.Services.Message).
using System.Collections.Generic;

namespace WPFFramework.Services.Message
{
    public interface ICutlistOutputCommandMessage
    {
        int iMode { get; }
        IEnumerable<string> CfgList { get; }
    }

    public class CutlistOutputCommandMessage : ICutlistOutputCommandMessage
    {
        public int iMode { get; }
        public IEnumerable<string> CfgList { get; }

        public CutlistOutputCommandMessage(int mode, IEnumerable<string> cfgList)
        {
            iMode = mode;
            CfgList = cfgList;
        }
    }
}

namespace WpfFramework.Services.Message
{
    public interface ICamReportWindowSourceInitializedMessage
    {
    }

    public class CamReportWindowSourceInitializedMessage : ICamReportWindowSourceInitializedMessage
    {
    }
}
