// Plain stand-in of the vendor's ElementManagerControl.Services: the item to select initially, and the enum localizer.
using System;
using dorronoLibrary.dorrono.Translation.Constraints;
using EnumShare;

namespace ElementManagerControl.Services
{
    public interface ISelectedItemInfo
    {
        string ItemName { get; set; }
        FolderItemType ItemType { get; set; }
        int? ItemDirId { get; set; }
        SelectedObjItemType? ContentType { get; set; }
        IntPtr? ParentHwnd { get; set; }
    }

    public class SelectedItemInfo : ISelectedItemInfo
    {
        public string ItemName { get; set; }

        public FolderItemType ItemType { get; set; } = FolderItemType.None;

        public int? ItemDirId { get; set; }

        public SelectedObjItemType? ContentType { get; set; }

        public IntPtr? ParentHwnd { get; set; }
    }

    public class EnumLocalizer : IEnumLocalizer
    {
    }
}
