/*
 * Code-behind of a dialog window. On load it registers a UI dispatcher for this window when none
 * exists and calls ViewLoded when the DataContext is a PDTLinkWindowViewModel. Once the native
 * window exists it sends a CutlistWindowSourceInitializedMessage, and the F1 key sends a
 * StartHelpMessage. All of this goes through the service locator and the shared message broker,
 * and each handler logs exceptions instead of letting them escape.
 */
using System;
using System.Windows;
using System.Windows.Input;

using dorrono.Base;
using dorrono.MVVMHelper;

namespace AutoCADInterface
{
    public partial class PDTLinkWindowView : Window
    {
        public PDTLinkWindowView()
        {
            InitializeComponent();
        }

        #region Window Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                dorronoLogging.Log(CoderE.WPFFRAMEWORK, SeverityE.TRACE, "PDTLinkWindowView: PDTLinkWindowView.Window_Loaded(object, RoutedEventArgs)...");
                IUIDispatcher dispatcher = null;

                // Only a window that finds no dispatcher registers one, and only then is it stored
                // as MAIN_WINDOW; later windows reuse the existing dispatcher and leave the
                // setting as it is.
                if (!ServiceLocator.TryResolve(out dispatcher))
                {
                    dispatcher = new UIDispatcher();
                    dispatcher.Dispatcher = this.Dispatcher;
                    dispatcher.Window = this;
                    ServiceLocator.Add<IUIDispatcher>(dispatcher);

                    IApplicationSettings appSettings = null;
                    if (ServiceLocator.TryResolve(out appSettings))
                    {
                        appSettings.SetSetting("MAIN_WINDOW", this, true);
                    }
                }

                // The as-cast gives null for any other DataContext, so ViewLoded is skipped
                // without an error.
                PDTLinkWindowViewModel pdtLinkWindowViewModel = this.DataContext as PDTLinkWindowViewModel;
                if (pdtLinkWindowViewModel != null)
                    pdtLinkWindowViewModel.ViewLoded();

                dorronoLogging.Log(CoderE.WPFFRAMEWORK, SeverityE.TRACE, "PDTLinkWindowView: ...PDTLinkWindowView.Window_Loaded(object, RoutedEventArgs) complete.");
            }
            catch (Exception ex)
            {
                dorronoLogging.Log(CoderE.WPFFRAMEWORK, ex, "PDTLinkWindowView.Window_Loaded(object, RoutedEventArgs): Exception occurred!");
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The base call raises SourceInitialized before the message goes out.
            base.OnSourceInitialized(e);
            try
            {
                dorronoLogging.Log(CoderE.WPFFRAMEWORK, SeverityE.TRACE, "PDTLinkWindowView: OnSourceInitialized(EventArgs)...");
                IMessageBroker messageBroker = null;
                if (ServiceLocator.TryResolve(out messageBroker))
                {
                    Services.Message.ICutlistWindowSourceInitializedMessage message = new Services.Message.CutlistWindowSourceInitializedMessage();
                    // The message is sent only when a broker is registered.
                    messageBroker.TryReceive(message);
                }
                dorronoLogging.Log(CoderE.WPFFRAMEWORK, SeverityE.TRACE, "PDTLinkWindowView: ...OnSourceInitialized(EventArgs) complete.");
            }
            catch (Exception ex)
            {
                dorronoLogging.Log(CoderE.WPFFRAMEWORK, ex, "PDTLinkWindowView.OnSourceInitialized(EventArgs): Exception occurred!");
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.TRACE, "PDTLinkWindowView: Window_KeyDown(object, KeyEventArgs)...");
                // Any other key only produces the two log entries.
                if (e.Key == Key.F1)
                {
                    IMessageBroker messageBroker = null;
                    if (ServiceLocator.TryResolve(out messageBroker))
                    {
                        // No HelpID is set here; PDTLinkWindowViewModel.OnStartHelp, when
                        // subscribed, opens its fixed help id.
                        WPFFramework.HelperClassen.IStartHelpMessage message = new WPFFramework.HelperClassen.StartHelpMessage();
                        messageBroker.TryReceive(message);
                    }
                }
                dorronoLogging.Log(CoderE.WPFFRAMEWORK, SeverityE.TRACE, "PDTLinkWindowView: ...Window_KeyDown(object, KeyEventArgs) complete.");
            }
            catch (Exception ex)
            {
                dorronoLogging.Log(CoderE.WPFFRAMEWORK, ex, "PDTLinkWindowView.Window_KeyDown(object, KeyEventArgs): Exception occurred!");
            }
        }

        #endregion
    }
}
