// Plain stand-ins of the vendor's settings store (it only keeps the settings it is given), its enum localizer interface and its licence manager (it refuses).
using System;
using System.Collections.Generic;
using System.Configuration;
using dorrono.Base;

namespace dorrono.LicenseManager
{
    // Plain stand-in of the vendor's licence manager: it refuses.
    public static class LicenseManagerController
    {
        public static void InitAndStartup(Dictionary<string, object> parameters, Dictionary<string, object> results)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Error, "LicenseManagerController.InitAndStartup: no licence server, licence refused");
        }

        public static void InitBaseServices()
        {
        }
    }
}

namespace dorrono.Settings.Constraints
{
    public interface ISettingsStore
    {
    }
}

namespace dorrono.Settings
{
    public class SettingsStore : dorrono.Settings.Constraints.ISettingsStore
    {
        private readonly ApplicationSettingsBase _settings;

        public SettingsStore(ApplicationSettingsBase settings)
        {
            _settings = settings;
        }
    }
}

namespace dorronoLibrary.dorrono.Translation.Constraints
{
    public interface IEnumLocalizer
    {
    }
}
