// Plain stand-in of the vendor's WPFFrameworkStyle.Services: the gui style types and the style service.
using System.Windows;

namespace WPFFrameworkStyle.Services
{
    public enum GuiStyleType
    {
        ixStandard = 0,
        Classic = ixStandard,
        ixArch = 1,
        ClassicInvert = ixArch,
        c2020 = 2,
        Elegant = c2020
    }

    public class GuiStyleService
    {
        public void InitStyle(Application app, int scaleStyle, GuiStyleType type, int themeStyle)
        {
        }
    }
}
