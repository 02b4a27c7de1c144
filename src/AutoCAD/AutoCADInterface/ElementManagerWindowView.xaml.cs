/*
 * Code-behind for the element manager window, linking window lifecycle and key events to its
 * ElementManagerWindowViewModel and to the IMessageBroker taken from the ServiceLocator. On load
 * it registers the window as message-box owner and tells the view model the view has loaded. When
 * the window source is initialized it sends a source-initialized message and later puts back the
 * pinned status that was read before sending it. F1 sends a help-start message; when no broker can
 * be resolved, that message and the source-initialized message are not sent.
 */
using dorrono.Base;
using dorrono.MVVMHelper;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace AutoCADInterface
{
    /// <summary>
    /// Interaction logic for ElementManagerWindowView.xaml
    /// </summary>
    public partial class ElementManagerWindowView : Window
    {
        /// <summary>
        /// Sets the parent of a child window.
        /// </summary>
        /// <param name="hWndChild">The HWND of the child window.</param>
        /// <param name="hWndParent">The HWND of the new parent.</param>
        /// <returns>HWND of the previous parent</returns>
        [DllImport("User32", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndParent);

        /// <summary>
        /// A typed delegate so Dispatcher.BeginInvoke can pass the bool argument to
        /// SetMainViewModel_PinnedStatus.
        /// </summary>
        private delegate void SetMainViewModel_PinnedStatusInvokeDelegate(bool value);

        public ElementManagerWindowView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The owner is registered before the view model is notified, so message boxes raised
        /// during ViewLoded already have this window to attach to.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TimeSpanLog.TimeLog("Start ElementManagerWindowView.Window_Loaded(sender, e)");
            WPFFramework.HelperClassen.MessageBoxHelper.RegisterOwner(this);
            if (this.DataContext is ElementManagerWindowViewModel viewModel)
            {
                viewModel.ViewLoded();
            }
            TimeSpanLog.TimeLog("End ElementManagerWindowView.Window_Loaded(sender, e)");
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            TimeSpanLog.TimeLog("Start ElementManagerWindowView.OnSourceInitialized(e)");
            IMessageBroker messageBroker;
            if (ServiceLocator.TryResolve<IMessageBroker>(out messageBroker))
            {
                // The pinned status is read before the message is sent, keeping the value it had
                // ahead of any message handling.
                bool? oldValue = GetMainViewModel_PinnedStatus();
                ElementManagerControl.Services.Message.IElementManagerWindowSourceInitializedMessage message = new ElementManagerControl.Services.Message.ElementManagerWindowSourceInitializedMessage();
                messageBroker.TryReceive(message);
                if (oldValue.HasValue)
                {
                    // Queued with BeginInvoke instead of called directly, so the saved pinned
                    // status is applied after the current dispatcher work, including the message
                    // just sent, has finished; nothing is restored when the status was null.
                    Application.Current.Dispatcher.BeginInvoke(new SetMainViewModel_PinnedStatusInvokeDelegate(SetMainViewModel_PinnedStatus), oldValue.Value);
                }
            }
            TimeSpanLog.TimeLog("End ElementManagerWindowView.OnSourceInitialized(e)");
        }

        /// <summary>
        /// Returns null and logs an error when the DataContext is not an
        /// ElementManagerWindowViewModel.
        /// </summary>
        private bool? GetMainViewModel_PinnedStatus()
        {
            bool? pinnedStatus = null;
            ElementManagerWindowViewModel viewModel = this.DataContext as ElementManagerWindowViewModel;
            if (dorronoLogging.CheckBool(viewModel != null, CoderE.DEG_JES, SeverityE.Error, "ElementManagerWindowView.GetMainViewModel_PinnedStatus(): viewModel == null"))
            {
                pinnedStatus = viewModel.GetMainViewModel_PinnedStatus();
            }
            return pinnedStatus;
        }

        /// <summary>
        /// Does nothing beyond logging an error when the DataContext is not an
        /// ElementManagerWindowViewModel.
        /// </summary>
        private void SetMainViewModel_PinnedStatus(bool value)
        {
            ElementManagerWindowViewModel viewModel = this.DataContext as ElementManagerWindowViewModel;
            if (dorronoLogging.CheckBool(viewModel != null, CoderE.DEG_JES, SeverityE.Error, "ElementManagerWindowView.SetMainViewModel_PinnedStatus(): viewModel == null"))
            { 
                viewModel.SetMainViewModel_PinnedStatus(value);
            }
        }

        /// <summary>
        /// Only F1 is handled; it sends a StartHelpMessage through the broker, and all other keys
        /// pass through untouched.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                IMessageBroker messageBroker;
                if (ServiceLocator.TryResolve<IMessageBroker>(out messageBroker))
                {
                    WPFFramework.HelperClassen.IStartHelpMessage message = new WPFFramework.HelperClassen.StartHelpMessage();
                    messageBroker.TryReceive(message);
                }
            }
            
        }
    }
}
