// Plain stand-in of the CAD host (the ARX module) and of the native core DorronoGen23.dll; they read the host's ini file.
using System;
using System.IO;
using dorrono.Base;
using dorrono.MVVMHelper;

namespace WPFFramework.Services
{
    public enum HardlockFeatureId
    {
        FID_KALKULATION = 10,
        FID_PLAN = 46
    }

    public enum GetDorronoRegKey_Flags
    {
        None = 0
    }

    public enum Unit
    {
        MM = 0,
        INCH = 1
    }

    public interface IimosAPIInterface
    {
        string GetDorronoBinDirectory();
        int GetDorronoEnvSetting(string name, out string value);
        int GetDorronoIniSetting(string section, string key, string defaultValue, out string value);
        string GetDorronoIniFile();
        int HardlockCheck(HardlockFeatureId id);
        string GetStandardRegKey(GetDorronoRegKey_Flags flags);
        bool GetGlobalDocAuftragsnummer(out string value);
        bool GetLocaleSettings(ref string language, ref string language2, ref Unit unit, ref bool showMsgNumbers);
        void EnsureInstanceExistsInDorrono(Guid id);
        void SetInDoModal(Guid id, bool bInDoModal);
        void DestroyInstanceInDorrono(Guid id);
        bool? IsEndDialogByDoubleClickEnabled();
    }

    public abstract class dorronoAPIInterface : IimosAPIInterface
    {
        private readonly string _iniFile;

        protected dorronoAPIInterface(string iniFile)
        {
            _iniFile = iniFile;
        }

        public string GetDorronoBinDirectory()
        {
            return Path.GetDirectoryName(typeof(dorronoAPIInterface).Assembly.Location);
        }

        public int GetDorronoEnvSetting(string name, out string value)
        {
            value = IniFile.Read(_iniFile, "ENV", name);
            if (value == null)
            {
                value = string.Empty;
                return -1;
            }
            return value.Length;
        }

        public int GetDorronoIniSetting(string section, string key, string defaultValue, out string value)
        {
            value = IniFile.Read(_iniFile, section, key) ?? defaultValue ?? string.Empty;
            return value.Length;
        }

        public string GetDorronoIniFile()
        {
            return _iniFile;
        }

        public int HardlockCheck(HardlockFeatureId id)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Error, "HardlockCheck(" + id + "): no dongle, feature refused");
            return 0;
        }

        public string GetStandardRegKey(GetDorronoRegKey_Flags flags)
        {
            return @"SOFTWARE\dorrono AG\GLOBAL";
        }

        public bool GetGlobalDocAuftragsnummer(out string value)
        {
            value = string.Empty;
            return false;
        }

        public bool GetLocaleSettings(ref string language, ref string language2, ref Unit unit, ref bool showMsgNumbers)
        {
            string value;
            if (GetDorronoEnvSetting("LANGUAGE", out value) < 0)
            {
                return false;
            }
            language = value;
            if (GetDorronoEnvSetting("LANGUAGE2", out value) >= 0)
            {
                language2 = value;
            }
            Unit unitValue;
            if ((GetDorronoEnvSetting("UNIT", out value) >= 0) && Enum.TryParse(value, true, out unitValue))
            {
                unit = unitValue;
            }
            if (GetDorronoEnvSetting("SHOW_MSG_NUMBERS", out value) >= 0)
            {
                showMsgNumbers = value == "1";
            }
            return true;
        }

        public void EnsureInstanceExistsInDorrono(Guid id)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "EnsureInstanceExistsInDorrono(" + id + ")");
        }

        public void SetInDoModal(Guid id, bool bInDoModal)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "SetInDoModal(" + id + ", " + bInDoModal + ")");
        }

        public void DestroyInstanceInDorrono(Guid id)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "DestroyInstanceInDorrono(" + id + ")");
        }

        public bool? IsEndDialogByDoubleClickEnabled()
        {
            return null;
        }
    }

    public class dorronoAPIAutoCadInterface : dorronoAPIInterface
    {
        public dorronoAPIAutoCadInterface(string arxName)
            : base(Path.GetFullPath(arxName + ".ini"))
        {
        }
    }

    public class dorronoGenAPIInterface : dorronoAPIInterface
    {
        public bool IsInitCore { get; private set; }

        public dorronoGenAPIInterface(string dllPath)
            : base(null)
        {
        }

        public void InitCore(string assemblyLocation, string dbUser, string dbServer, string dbDatabase, string dbPassword)
        {
            IsInitCore = true;
        }
    }

    public class dorronoCfgInterface
    {
        private string _iniFile;

        public dorronoCfgInterface()
        {
            IimosAPIInterface host;
            if (ServiceLocator.TryResolve(out host) && (host != null))
            {
                _iniFile = host.GetDorronoIniFile();
            }
        }

        public void GetDorronoIniFiles(ref string iniFileName, ref string secondIniFileName)
        {
            if (!string.IsNullOrEmpty(iniFileName))
            {
                _iniFile = Path.GetFullPath(iniFileName);
            }
            iniFileName = _iniFile;
            secondIniFileName = string.Empty;
        }

        public string IniReadValue(string section, string key)
        {
            return IniFile.Read(_iniFile, section, key) ?? string.Empty;
        }

        public void IniWriteValue(string section, string key, string value)
        {
            IniFile.Write(_iniFile, section, key, value);
        }
    }
}
