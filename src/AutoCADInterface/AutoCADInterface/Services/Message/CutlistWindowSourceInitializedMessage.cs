using imos.MVVMHelper;

namespace AutoCADInterface.Services.Message
{
    public class CutlistWindowSourceInitializedMessage : ICutlistWindowSourceInitializedMessage
    {
    }
}
