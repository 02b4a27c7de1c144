// Plain stand-in of the vendor's report windows and controls (WPFFramework.View.Report, WPFFramework.ViewModel.Report).
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using dorrono.Base;
using dorrono.Data.Model.Report;
using dorrono.MVVMHelper;
using WPFFramework.Services.Message;
using WPFFramework.View.Report;
using WpfFramework.Services.Message;

namespace WPFFramework.View.Report
{
    public class ReportControlView : ContentControl
    {
    }

    public class CutlistOutputControlView : ContentControl
    {
    }

    public class CamReportWindowView : SourceInitializedWindow<ICamReportWindowSourceInitializedMessage>
    {
        public CamReportWindowView()
            : base(new CamReportWindowSourceInitializedMessage())
        {
        }
    }
}

namespace WPFFramework.ViewModel.Report
{
    public class ReportControlViewModel : ViewModelBaseDisposable
    {
        public BomlistParameters BomlistParameters { get; set; }

        public void ClearBomTree()
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "ReportControlViewModel.ClearBomTree(): no bill of materials loaded");
        }
    }

    public class CutlistOutputControlViewModel : ViewModelBaseDisposable
    {
        private readonly int _mode;
        private readonly List<string> _preselection = new List<string>();

        public CutlistOutputControlViewModel(int mode)
        {
            _mode = mode;
        }

        public void FillTree()
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "CutlistOutputControlViewModel.FillTree(): no cutlist configurations available, the tree shows the preselection");
        }

        public void PreselectTree(string selection)
        {
            _preselection.Clear();
            if (!string.IsNullOrEmpty(selection))
            {
                _preselection.AddRange(selection.Split(',').Select(entry => entry.Trim()).Where(entry => entry.Length > 0));
            }
        }

        public void FillView(CutlistOutputControlView view)
        {
            Button ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(8) };
            ok.Click += (sender, e) => SendCommand(_mode, _preselection.ToList());
            Button cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80, Margin = new Thickness(8) };
            cancel.Click += (sender, e) => Window.GetWindow(view).Close();
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(new ListBox { ItemsSource = _preselection });
            view.Content = panel;
        }

        private static void SendCommand(int mode, List<string> cfgList)
        {
            IMessageBroker messageBroker;
            if (ServiceLocator.TryResolve(out messageBroker))
            {
                messageBroker.TryReceive<ICutlistOutputCommandMessage>(new CutlistOutputCommandMessage(mode, cfgList));
            }
        }
    }

    public class CamReportWindowViewModel
    {
        public CamReportWindowViewModel(string currentOrder, string projectPath)
        {
        }
    }
}
