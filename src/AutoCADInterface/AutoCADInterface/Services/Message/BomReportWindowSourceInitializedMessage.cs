/*
 * Empty message class; only its interface type identifies it when it is sent.
 */
using dorrono.MVVMHelper;

namespace AutoCADInterface.Services.Message
{
    public class BomReportWindowSourceInitializedMessage : IBomReportWindowSourceInitializedMessage
    {
    }
}
