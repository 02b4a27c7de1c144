// Plain stand-in helper of the vendor's windows: sends the window's message once it has a handle, so that the plug-in restores the saved placement.
using System;
using System.Windows;
using dorrono.MVVMHelper;

namespace WPFFramework.View
{
    public abstract class SourceInitializedWindow<TMessage> : Window
    {
        private readonly TMessage _message;

        protected SourceInitializedWindow(TMessage message)
        {
            _message = message;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IMessageBroker messageBroker;
            if (ServiceLocator.TryResolve(out messageBroker))
            {
                messageBroker.TryReceive<TMessage>(_message);
            }
        }
    }
}
