// Plain stand-in of the vendor's embedded browser views (WPFFramework.CefControls): the factory and the message to the views.
namespace WPFFramework.CefControls.Messages
{
    public interface ICefViewExecuteJavaScriptMessage
    {
    }

    public class CefViewSetActiveDocumentMessage : ICefViewExecuteJavaScriptMessage
    {
        public string ActiveDocPtr { get; }

        public CefViewSetActiveDocumentMessage(string activeDocPtr)
        {
            ActiveDocPtr = activeDocPtr;
        }
    }
}

namespace WPFFramework.CefControls.Services
{
    public interface ICefViewFactory
    {
    }

    public class CefViewFactory : ICefViewFactory
    {
    }
}
