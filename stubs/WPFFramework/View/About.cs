// Plain stand-in of the vendor's about dialog (WPFFramework.View.dorronoGlobalAboutDialog and its view model).
using System.Windows;

namespace WPFFramework.View
{
    public class dorronoGlobalAboutDialog : Window
    {
    }
}

namespace WPFFramework.ViewModel
{
    public class dorronoGlobalAboutDialogViewModel
    {
        public dorronoGlobalAboutDialogViewModel(WPFFramework.View.dorronoGlobalAboutDialog view)
        {
        }
    }
}
