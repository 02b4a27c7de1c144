/*
 * Code-behind for a WPF report window that connects itself to the shared service locator and
 * message broker. On Loaded, the first window to load registers a UI dispatcher bound to itself
 * and stores itself under MAIN_WINDOW in the application settings; it then notifies its view model
 * that the view is loaded. Once the native window source exists, a source-initialized message is
 * sent through the broker, and F1 sends a start-help message. Each handler logs on entry and exit,
 * and catches and logs any exception so that none reaches the WPF event pipeline.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows;
using dorrono.Base;
using dorrono.MVVMHelper;
using WPFFramework.HelperClassen;
using AutoCADInterface.Services.Message;

namespace AutoCADInterface
{
  /// <summary>
  /// Interaction logic for BomReportWindowView.xaml
  /// </summary>
  public partial class BomReportWindowView : System.Windows.Window
  {
    /// <summary>
    /// Win32 import that makes one native window handle a child of another.
    /// </summary>
    [DllImport("User32", ExactSpelling = true, CharSet = CharSet.Auto)]
    internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndParent);

    public BomReportWindowView()
    {
      InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        dorronoLogging.Log(CoderE.General, SeverityE.Info, "BomReportWindowView: BomReportWindowView.Window_Loaded(object, RoutedEventArgs)...");

        IUIDispatcher uiDispatcher = null;
        // A dispatcher is registered only when none exists yet. If another window registered
        // first, this window replaces nothing and does not set MAIN_WINDOW.
        if (ServiceLocator.TryResolve<IUIDispatcher>(out uiDispatcher) == false)
        {
          uiDispatcher = new UIDispatcher();
          uiDispatcher.Dispatcher = this.Dispatcher;
          uiDispatcher.Window = this;
          ServiceLocator.Add<IUIDispatcher>(uiDispatcher);

          dorrono.MVVMHelper.IApplicationSettings appSettings = null;
          if (ServiceLocator.TryResolve<dorrono.MVVMHelper.IApplicationSettings>(out appSettings))
          {
            appSettings.SetSetting("MAIN_WINDOW", this, true);
          }
        }

        // The 'as' cast gives null when the data context is missing or has another type, and the
        // load notification is then skipped.
        BomReportWindowViewModel viewModel = this.DataContext as BomReportWindowViewModel;
        if (viewModel != null)
        {
          viewModel.ViewLoded();
        }

        dorronoLogging.Log(CoderE.General, SeverityE.Info, "BomReportWindowView: ...BomReportWindowView.Window_Loaded(object, RoutedEventArgs) complete.");
      }
      catch (Exception excp)
      {
        dorronoLogging.Log(CoderE.General, excp, "BomReportWindowView.Window_Loaded(object, RoutedEventArgs): Exception occurred!");
      }
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
      // The base call runs first so that the SourceInitialized event is raised before the message
      // goes out.
      base.OnSourceInitialized(e);
      try
      {
        dorronoLogging.Log(CoderE.General, SeverityE.Info, "BomReportWindowView: OnSourceInitialized(EventArgs)...");

        IMessageBroker messageBroker = null;
        // Without a registered broker the message is not sent, and only the log entries remain.
        if (ServiceLocator.TryResolve<IMessageBroker>(out messageBroker))
        {
          IBomReportWindowSourceInitializedMessage message = new BomReportWindowSourceInitializedMessage();
          messageBroker.TryReceive<IBomReportWindowSourceInitializedMessage>(message);
        }

        dorronoLogging.Log(CoderE.General, SeverityE.Info, "BomReportWindowView: ...OnSourceInitialized(EventArgs) complete.");
      }
      catch (Exception excp)
      {
        dorronoLogging.Log(CoderE.General, excp, "BomReportWindowView.OnSourceInitialized(EventArgs): Exception occurred!");
      }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      try
      {
        dorronoLogging.Log(CoderE.General, SeverityE.Info, "BomReportWindowView: Window_KeyDown(object, KeyEventArgs)...");
        // Only F1 is acted on. Other keys produce only the two log entries, and e.Handled is never
        // set here.
        if (e.Key == Key.F1)
        {
          IMessageBroker messageBroker = null;
          if (ServiceLocator.TryResolve<IMessageBroker>(out messageBroker))
          {
            IStartHelpMessage message = new StartHelpMessage();
            messageBroker.TryReceive<IStartHelpMessage>(message);
          }
        }
        dorronoLogging.Log(CoderE.General, SeverityE.Info, "BomReportWindowView: ...Window_KeyDown(object, KeyEventArgs) complete.");
      }
      catch (Exception excp)
      {
        dorronoLogging.Log(CoderE.General, excp, "BomReportWindowView.Window_KeyDown(object, KeyEventArgs): Exception occurred!");
      }
    }
  }
}
