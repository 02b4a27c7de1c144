// Plain stand-in of the vendor's order data and favourite principle windows: an OK and a Cancel button that set the dialog result.
using System;
using System.Windows;
using dorrono.MVVMHelper;
using AutoCADInterface.Services.Message;
using ElementManagerControl.Services.Message;
using WPFFramework.View;

namespace ElementManagerControl.View.OrderData
{
    public class OrderDataMainWindowView : Window
    {
        public OrderDataMainWindowView()
        {
            Title = "Order data";
            OkCancelButtons.AddTo(this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IMessageBroker messageBroker;
            if (ServiceLocator.TryResolve(out messageBroker))
            {
                messageBroker.TryReceive<IOrderDataWndSourceInitializedMessage>(new OrderDataWndSourceInitializedMessage());
            }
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
}
