// Plain stand-in of the vendor's order data and favourite principle windows: an OK and a Cancel button that set the dialog result.
using AutoCADInterface.Services.Message;
using ElementManagerControl.Services.Message;
using WPFFramework.View;

namespace ElementManagerControl.View.OrderData
{
    public class OrderDataMainWindowView : SourceInitializedWindow<IOrderDataWndSourceInitializedMessage>
    {
        public OrderDataMainWindowView()
            : base(new OrderDataWndSourceInitializedMessage())
        {
            Title = "Order data";
            OkCancelButtons.AddTo(this);
        }
    }

    public class FavoritePrincipleItemSelectView : SourceInitializedWindow<IFavoriteWindowSourceInitializedMessage>
    {
        public FavoritePrincipleItemSelectView()
            : base(new FavoriteWindowSourceInitializedMessage())
        {
            Title = "Favorite principle";
            OkCancelButtons.AddTo(this);
        }
    }
}
