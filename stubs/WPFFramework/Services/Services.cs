// Plain stand-ins of the vendor's UI services (WPFFramework.Services, .Services.DesignManager, the folder tree's drag and drop handler).
using dorrono.Base;
using WPFFramework.ViewModel.FolderTree.Constraints;

namespace WPFFramework.Services
{
    public interface IEnvironmentService
    {
    }

    public class EnvironmentService : IEnvironmentService
    {
    }

    public class SettingsService : ISettingsService
    {
    }

    public class DndHandler : IDndHandler
    {
    }
}

namespace WPFFramework.Services.DesignManager
{
    public interface IGlobalSettingsProfileService
    {
    }

    public class GlobalSettingsProfileService : IGlobalSettingsProfileService
    {
    }
}

namespace WPFFramework.ViewModel.FolderTree.Constraints
{
    public interface IDndHandler
    {
    }
}
