// Plain stand-in of the vendor's ElementManagerControl.Services.Message: the messages of the Element Manager, sent through the IMessageBroker.
using EnumShare;

namespace ElementManagerControl.Services.Message
{
    public interface IElementManagerWindowSourceInitializedMessage
    {
    }

    public class ElementManagerWindowSourceInitializedMessage : IElementManagerWindowSourceInitializedMessage
    {
    }

    public interface IFavoriteWindowSourceInitializedMessage
    {
    }

    public class FavoriteWindowSourceInitializedMessage : IFavoriteWindowSourceInitializedMessage
    {
    }

    public interface ISelectedHierarchyItemMessage
    {
    }

    public class SelectedHierarchyItemMessage : ISelectedHierarchyItemMessage
    {
        public SelectedObjItemType SelectedItem { get; set; }

        public bool FromExternalCall { get; set; }
    }

    public interface IFindAndSelectFolderItemMessage
    {
        string Name { get; }
        FolderItemType Type { get; }
        int DirId { get; }
    }

    public class FindAndSelectFolderItemMessage : IFindAndSelectFolderItemMessage
    {
        public string Name { get; set; }

        public FolderItemType Type { get; set; } = FolderItemType.None;

        public int DirId { get; set; }
    }

    public interface IFolderTreeViewRefreshMessage
    {
    }

    public class FolderTreeViewRefreshMessage : IFolderTreeViewRefreshMessage
    {
    }

    public interface ICtrlSButtonPressMessage
    {
    }

    public class CtrlSButtonPressMessage : ICtrlSButtonPressMessage
    {
    }
}

namespace AutoCADInterface.Services.Message
{
    // Named by the plug-in, sent by the order data window.
    public interface IOrderDataWndSourceInitializedMessage
    {
    }

    public class OrderDataWndSourceInitializedMessage : IOrderDataWndSourceInitializedMessage
    {
    }
}
