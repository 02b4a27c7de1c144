/*
 * Declares two empty interfaces that carry no members and serve only as type markers.
 */
namespace AutoCADInterface.Services.Message
{
    public interface IBomReportWindowSourceInitializedMessage
    {
    }

    public interface ICutlistWindowSourceInitializedMessage
    {
    }
}
