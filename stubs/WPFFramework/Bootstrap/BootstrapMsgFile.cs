// Replacement of the vendor's WPFFramework.Bootstrap.Lib.BootstrapMsgFile: loads the message file named in the settings.
using dorrono.MVVMHelper;
using dorrono.Translation;

namespace WPFFramework.Bootstrap.Lib
{
    public class BootstrapMsgFile
    {
        public void Start(IApplicationSettings settings)
        {
            if (ServiceLocator.Has<IMSGFile>())
            {
                return;
            }

            string msgFileName = settings.GetSetting("MSG_FILE") as string;
            string language = settings.GetSetting("LANGUAGE") as string;
            if (string.IsNullOrEmpty(msgFileName) || string.IsNullOrEmpty(language))
            {
                return;
            }

            MSGFile msgFile = new MSGFile(msgFileName, language, settings.GetSetting("LANGUAGE2") as string);
            msgFile.ShowMSGNumber = (settings.GetSetting("SHOW_MSG_NUMBERS") as bool?) ?? false;
            ServiceLocator.AddGlobal<IMSGFile>(msgFile);
        }
    }
}
