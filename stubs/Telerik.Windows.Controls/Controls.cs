// Plain stand-in of Telerik.Windows.Controls: the application theme and the ribbon control.
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class Theme
    {
    }

    public class Windows8Theme : Theme
    {
    }

    public static class StyleManager
    {
        /// <summary>
        /// Only stored in this stub; in Telerik, setting it restyles the Telerik controls.
        /// </summary>
        public static Theme ApplicationTheme { get; set; }
    }

    public class RadRibbonView : Control
    {
    }
}
