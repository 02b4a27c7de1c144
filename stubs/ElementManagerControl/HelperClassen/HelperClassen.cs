// Plain stand-in of the vendor's ElementManagerControl.HelperClassen: control settings and splitter values kept as given, the enum converter, the favourite and data lists.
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
            switch (folderItemType)
            {
                case FolderItemType.Article:
                    return SelectedObjItemType.Article;
                case FolderItemType.Component:
                    return SelectedObjItemType.Component;
                case FolderItemType.Material:
                    return SelectedObjItemType.Material;
                case FolderItemType.Surface:
                    return SelectedObjItemType.Surface;
                case FolderItemType.Profile:
                    return SelectedObjItemType.Profile;
                case FolderItemType.Fitting:
                    return SelectedObjItemType.Fitting;
                default:
                    return SelectedObjItemType.None;
            }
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
