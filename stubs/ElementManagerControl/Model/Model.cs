// Plain stand-in of the vendor's ElementManagerControl.Model: the item the Element Manager hands back on OK.
using EnumShare;

namespace ElementManagerControl.Model
{
    public class CallbackItemInfo
    {
        public string Name { get; set; }

        public FolderItemType FolderType { get; set; }
    }
}
