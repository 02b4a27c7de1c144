// Plain stand-in of the vendor's order data and favourite principle windows: an OK and a Cancel button that set the dialog result.
using System;
using System.Windows;
using dorrono.MVVMHelper;
using ElementManagerControl.Services.Message;
using System.Windows.Controls;

namespace ElementManagerControl.View.OrderData
{
    public class OrderDataMainWindowView : Window
    {
        public OrderDataMainWindowView()
        {
            Title = "Order data";
            OkCancelButtons.AddTo(this);
        }
    }

    public class FavoritePrincipleItemSelectView : Window
    {
        public FavoritePrincipleItemSelectView()
        {
            Title = "Favorite principle";
            OkCancelButtons.AddTo(this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IMessageBroker messageBroker;
            if (ServiceLocator.TryResolve(out messageBroker))
            {
                messageBroker.TryReceive<IFavoriteWindowSourceInitializedMessage>(new FavoriteWindowSourceInitializedMessage());
            }
        }
    }

    internal static class OkCancelButtons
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
