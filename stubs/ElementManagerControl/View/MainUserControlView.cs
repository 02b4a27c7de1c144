// Plain stand-in of the vendor's Element Manager control: an OK and a Cancel button bound to its view model.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ElementManagerControl.View
{
    public class MainUserControlView : ContentControl
    {
        public MainUserControlView()
        {
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(CreateButton("OK", "OkCommand"));
            buttons.Children.Add(CreateButton("Cancel", "CancelCommand"));
            buttons.SetBinding(UIElement.VisibilityProperty, new Binding("IsControlOkCancelVisible") { Converter = new BooleanToVisibilityConverter() });
            Content = buttons;
        }

        private static Button CreateButton(string text, string commandPath)
        {
            Button button = new Button { Content = text, MinWidth = 75, Margin = new Thickness(4) };
            button.SetBinding(Button.CommandProperty, new Binding(commandPath));
            return button;
        }
    }
}
