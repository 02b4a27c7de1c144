// Replacement of the vendor's WPFFramework.HelperClassen: parameters, application settings, dongle cache, gui style and levels.
using System.Collections.Generic;
using dorrono.MVVMHelper;
using WPFFramework.Services;
using WPFFrameworkStyle.Services;

namespace WPFFramework.HelperClassen
{
    public interface IParameterDictionary
    {
    }

    public class ParameterDictionary : Dictionary<string, object>, IParameterDictionary
    {
    }

    public class dorronoApplicationSettings : IApplicationSettings
    {
        private readonly Dictionary<string, object> _settings = new Dictionary<string, object>();

        public object GetSetting(string key)
        {
            object value;
            _settings.TryGetValue(key, out value);
            return value;
        }

        public void SetSetting(string key, object value, bool isSaved = true)
        {
            _settings[key] = value;
        }

        public void DeleteSetting(string key)
        {
            _settings.Remove(key);
        }
    }

    public static class DongleHelperClass
    {
        private static readonly Dictionary<HardlockFeatureId, bool> _cachedFeatures = new Dictionary<HardlockFeatureId, bool>();

        public static void SetCachedFeature(HardlockFeatureId id, int exists)
        {
            _cachedFeatures[id] = exists != 0;
        }

        public static bool FeatureIdExists(HardlockFeatureId id)
        {
            bool exists;
            if (_cachedFeatures.TryGetValue(id, out exists))
            {
                return exists;
            }

            IimosAPIInterface host;
            return ServiceLocator.TryResolve(out host) && (host != null) && (host.HardlockCheck(id) == 1);
        }
    }

    public interface IGuiStyle
    {
        GuiStyleType GetGuiStyleType();
    }

    public class GuiStyle : IGuiStyle
    {
        private readonly GuiStyleType _guiStyleType;

        public GuiStyle(string guiStyle)
        {
            GuiStyleType guiStyleType;
            if (System.Enum.TryParse(guiStyle, true, out guiStyleType) && System.Enum.IsDefined(typeof(GuiStyleType), guiStyleType))
            {
                _guiStyleType = guiStyleType;
            }
        }

        public GuiStyleType GetGuiStyleType()
        {
            return _guiStyleType;
        }
    }

    public interface IDevLevel
    {
        float Value { get; }
    }

    public class DevLevel : IDevLevel
    {
        public float Value { get; private set; }

        public DevLevel(float value)
        {
            Value = value;
        }
    }

    public interface IGuiLevel
    {
        int Value { get; }
    }

    public class GuiLevel : IGuiLevel
    {
        public int Value { get; private set; }

        public GuiLevel(int value)
        {
            Value = value;
        }
    }

    // Handed to the dialogs by the plug-in, so that a dialog can let the user pick an item in the Element Manager.
    public interface IElementManagerCaller
    {
        int CallElementManager(ref string itemName, ref int itemType);
    }
}
