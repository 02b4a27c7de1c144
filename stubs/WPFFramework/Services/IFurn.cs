// Plain stand-in of the vendor's iFURN web service client and its connector window (the service can't be reached).
using System;
using System.Windows;
using System.Windows.Controls;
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
            SizeToContent = SizeToContent.WidthAndHeight;
            Button ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(8) };
            ok.Click += (sender, e) => DialogResult = true;
            Button cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80, Margin = new Thickness(8) };
            cancel.Click += (sender, e) => DialogResult = false;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            Content = buttons;
        }
    }
}
