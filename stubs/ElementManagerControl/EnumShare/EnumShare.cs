// Replacement of the vendor's EnumShare enums: the element kinds of the Element Manager and the settings groups of ResetSettingsToDefault.
using System;

namespace EnumShare
{
    public enum FolderItemType
    {
        None = -1,
        Article = 0,
        Component = 1,
        Material = 2,
        Surface = 3,
        Profile = 4,
        Fitting = 5
    }

    public enum SelectedObjItemType
    {
        None = 0,
        Article = 1,
        Component = 2,
        Material = 3,
        Surface = 4,
        Profile = 5,
        Fitting = 6
    }

    [Flags]
    public enum ProjectPropertiesSettingsType
    {
        All = 0,
        ElementManager = 1,
        BomReport = 2,
        ConnectionScanDialog = 4,
        VariableDialog = 8,
        Dorrono360Dialog = 16,
        CamReport = 32,
        Cutlist = 64,
        OrderData = 128,
        FeedbackDialog = 256,
        LicenseManagerDialog = 512,
        FavoriteWindow = 1024
    }
}
