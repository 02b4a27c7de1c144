using imos.MVVMHelper;

namespace AutoCADInterface.Services.Message
{
    public class BomReportWindowSourceInitializedMessage : IBomReportWindowSourceInitializedMessage
    {
    }
}
