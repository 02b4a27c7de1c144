/*
 * Empty message class; PDTLinkWindowView sends one from OnSourceInitialized.
 */
using dorrono.MVVMHelper;

namespace AutoCADInterface.Services.Message
{
    public class CutlistWindowSourceInitializedMessage : ICutlistWindowSourceInitializedMessage
    {
    }
}
