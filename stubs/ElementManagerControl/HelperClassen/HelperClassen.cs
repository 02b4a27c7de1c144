// Plain stand-in of the vendor's ElementManagerControl.HelperClassen: control settings and splitter values kept as given, the enum converter, the favourite and data lists.
using System;
using dorrono.MVVMHelper;
using EnumShare;

namespace ElementManagerControl.HelperClassen
{
    public class ControlSettingsHelper
    {
        private readonly string _xml;

        public ControlSettingsHelper(string xml, IApplicationSettings settings)
        {
            _xml = xml;
        }

        public string ToXmlString()
        {
            return _xml;
        }
    }

    public class SplitterValuesDictionary
    {
        private readonly string _xml;

        public SplitterValuesDictionary(string xml, IApplicationSettings settings)
        {
            _xml = xml;
        }

        public string ToXmlString()
        {
            return _xml;
        }
    }

    public static class EnumConverter
    {
        public static SelectedObjItemType SelectedItemTypeByFolderItemType(FolderItemType folderItemType)
        {
            SelectedObjItemType selectedItemType;
            // each kind has the same name in both enums
            return Enum.IsDefined(typeof(FolderItemType), folderItemType) && Enum.TryParse(folderItemType.ToString(), out selectedItemType) ? selectedItemType : SelectedObjItemType.None;
        }
    }

    public interface IimosFavoriteList
    {
    }

    public class dorronoFavoriteList : IimosFavoriteList
    {
    }

    public interface IimosDataList
    {
    }

    public class dorronoDataList : IimosDataList
    {
    }
}
