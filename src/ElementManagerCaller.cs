/*
 * Adapts an int-based item type to the owner's enum-typed CallElementManager, passing the name and
 * type through by reference.
 */
using WPFFramework.HelperClassen;

namespace AutoCADInterface
{
    public class ElementManagerCaller : IElementManagerCaller
    {
        private readonly Commands _owner;

        public ElementManagerCaller(Commands owner)
        {
            _owner = owner;
        }

        public int CallElementManager(ref string itemName, ref int itemType)
        {
            EnumShare.FolderItemType folderItemType = (EnumShare.FolderItemType)itemType;
            int retVal = _owner.CallElementManager(ref itemName, ref folderItemType);
            // The owner may change the enum value, so it is cast back to the caller's int after
            // the call.
            itemType = (int)folderItemType;
            return retVal;
        }
    }
}
