// Plain stand-in helper of the vendor's dialog windows: an OK and a Cancel button that set the window's dialog result.
using System.Windows;
using System.Windows.Controls;

namespace WPFFramework.View
{
    public static class OkCancelButtons
    {
        public static void AddTo(Window window)
        {
            Button ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(4) };
            ok.Click += (sender, e) => window.DialogResult = true;
            Button cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(4) };
            cancel.Click += (sender, e) => window.DialogResult = false;

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            window.Content = buttons;
            window.SizeToContent = SizeToContent.WidthAndHeight;
        }
    }
}
