// Replacement of the vendor's dorrono.MVVMHelper: service locator, message broker, settings interface, view model bases, commands.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using dorrono.Base;

namespace dorrono.MVVMHelper
{
    public static class ServiceLocator
    {
        private static Dictionary<Type, object> _services = new Dictionary<Type, object>();
        private static readonly Stack<Dictionary<Type, object>> _pushedServices = new Stack<Dictionary<Type, object>>();
        private static readonly Dictionary<Type, object> _globalServices = new Dictionary<Type, object>();

        public static bool HasServices()
        {
            return _services.Count > 0;
        }

        public static int PushServices()
        {
            int count = _services.Count;
            _pushedServices.Push(_services);
            _services = new Dictionary<Type, object>();
            return count;
        }

        public static void PopServices()
        {
            _services = (_pushedServices.Count > 0) ? _pushedServices.Pop() : new Dictionary<Type, object>();
        }

        public static void RemoveAll()
        {
            _services.Clear();
        }

        public static void Remove<T>()
        {
            _services.Remove(typeof(T));
        }

        public static void Add<T>(T instance)
        {
            _services[typeof(T)] = instance;
        }

        public static void AddGlobal<T>(T instance)
        {
            _globalServices[typeof(T)] = instance;
        }

        public static void RemoveGlobal<T>()
        {
            _globalServices.Remove(typeof(T));
        }

        public static bool Has<T>()
        {
            return _services.ContainsKey(typeof(T)) || _globalServices.ContainsKey(typeof(T));
        }

        public static bool TryResolve<T>(out T value)
        {
            object instance;
            if (_services.TryGetValue(typeof(T), out instance) || _globalServices.TryGetValue(typeof(T), out instance))
            {
                value = (T)instance;
                return true;
            }
            value = default(T);
            return false;
        }

        public static T Resolve<T>()
        {
            T value;
            if (!TryResolve(out value))
            {
                throw new InvalidOperationException("ServiceLocator: no service of type " + typeof(T).FullName);
            }
            return value;
        }
    }

    public interface IMessageBroker
    {
        void AddReceiver<T>(Action<T> receiver);
        void RemoveReceiver<T>(Action<T> receiver);
        bool TryReceive<T>(T message);
        void Receive<T>(T message);
    }

    public class MessageBroker : IMessageBroker
    {
        private readonly Dictionary<Type, List<Delegate>> _receivers = new Dictionary<Type, List<Delegate>>();

        public void AddReceiver<T>(Action<T> receiver)
        {
            List<Delegate> receivers;
            if (!_receivers.TryGetValue(typeof(T), out receivers))
            {
                receivers = new List<Delegate>();
                _receivers.Add(typeof(T), receivers);
            }
            receivers.Add(receiver);
        }

        public void RemoveReceiver<T>(Action<T> receiver)
        {
            List<Delegate> receivers;
            if (_receivers.TryGetValue(typeof(T), out receivers))
            {
                receivers.Remove(receiver);
            }
        }

        public bool TryReceive<T>(T message)
        {
            try
            {
                Receive(message);
                return true;
            }
            catch (Exception exc)
            {
                dorronoLogging.Log(CoderE.General, exc, "MessageBroker.TryReceive<" + typeof(T).Name + ">");
                return false;
            }
        }

        public void Receive<T>(T message)
        {
            List<Delegate> receivers;
            if (_receivers.TryGetValue(typeof(T), out receivers))
            {
                foreach (Action<T> receiver in receivers.ToList())
                {
                    receiver(message);
                }
            }
        }
    }

    public interface IApplicationSettings
    {
        object GetSetting(string key);
        void SetSetting(string key, object value, bool isSaved = true);
        void DeleteSetting(string key);
    }

    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
        }

        public static bool TryParseInvariantCulture(string s, out int value)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }
    }

    public abstract class ViewModelBaseDisposable : ViewModelBase, IDisposable
    {
        private bool _disposed;

        protected virtual void Deinitialize()
        {
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                Deinitialize();
            }
        }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

    public interface IUIDispatcher
    {
        Dispatcher Dispatcher { get; set; }
        Window Window { get; set; }
    }

    public class UIDispatcher : IUIDispatcher
    {
        public Dispatcher Dispatcher { get; set; }
        public Window Window { get; set; }
    }
}
