// Plain stand-in of the vendor's iFURN web service client and its connector window (the service can't be reached).
using System;
using System.Windows;
using dorrono.Base;
using dorrono.MVVMHelper;
using WPFFramework.ViewModel.iFurn;

namespace WPFFramework.Services.IFurn
{
    public class IFurnConnectHandler
    {
        public IFurnConnectHandler(WebConnect webConnect, string xmlFilePath, IApplicationSettings settings, IimosAPIInterface dorronoInterface)
        {
        }
    }

    public class IFurnService
    {
        public IFurnService(WebConnect webConnect, IFurnConnectHandler connectHandler, string serviceName)
        {
        }

        public void Start(string supplier, bool interactive, Action<Exception, bool> callback)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "IFurnService.Start(" + supplier.ToStringWithQuotationMarks() + "): iFURN service not available");
            callback(new InvalidOperationException("The iFURN service is not available."), false);
        }
    }
}

namespace WPFFramework.ViewModel.iFurn
{
    public class WebConnect
    {
    }

    public class iFurnConnectorViewModel
    {
        public iFurnConnectorViewModel(string uniqID)
        {
        }
    }
}

namespace WPFFramework.View.iFurn
{
    public class iFurnConnectorView : Window
    {
        public iFurnConnectorView()
        {
            Title = "iFURN";
            OkCancelButtons.AddTo(this);
        }
    }
}
