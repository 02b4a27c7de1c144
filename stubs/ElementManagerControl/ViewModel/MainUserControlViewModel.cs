// Plain stand-in of the vendor's Element Manager control view model: it remembers the item the plug-in asks to select and offers OK and Cancel.
using dorrono.Base;
using dorrono.MVVMHelper;
using ElementManagerControl.Model;
using ElementManagerControl.Model.HelperClassen;
using ElementManagerControl.Services.Message;
using EnumShare;

namespace ElementManagerControl.ViewModel
{
    public class MainUserControlViewModel : ViewModelBaseDisposable
    {
        private IMessageBroker _messageBroker;
        private string _selectedName;
        private FolderItemType _selectedType = FolderItemType.None;
        private bool _isControlOkCancelVisible;
        private RelayCommand _okCommand;
        private RelayCommand _cancelCommand;

        public MainUserControlViewModel()
        {
            if (ServiceLocator.TryResolve(out _messageBroker) && (_messageBroker != null))
            {
                _messageBroker.AddReceiver<IFindAndSelectFolderItemMessage>(OnFindAndSelectFolderItem);
            }
        }

        public event EventHandlerOk OnControlOKButtonEvent;

        public event EventHandlerCancel OnControlCancelButtonEvent;

        public bool IsControlOkCancelVisible
        {
            get { return _isControlOkCancelVisible; }
            set
            {
                _isControlOkCancelVisible = value;
                OnPropertyChanged(() => IsControlOkCancelVisible);
            }
        }

        public bool PinnedStatus { get; set; }

        public RelayCommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new RelayCommand(OkMethod);
                }
                return _okCommand;
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(CancelMethod);
                }
                return _cancelCommand;
            }
        }

        private void OnFindAndSelectFolderItem(IFindAndSelectFolderItemMessage message)
        {
            _selectedName = message.Name;
            _selectedType = message.Type;
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "MainUserControlViewModel: item to select is " + _selectedName + " (" + _selectedType + ")");
        }

        private void OkMethod(object param)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "MainUserControlViewModel: OK with " + _selectedName + " (" + _selectedType + ")");
            OnControlOKButtonEvent?.Invoke(new CallbackItemInfo { Name = _selectedName, FolderType = _selectedType });
        }

        private void CancelMethod(object param)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "MainUserControlViewModel: Cancel");
            OnControlCancelButtonEvent?.Invoke();
        }

        protected override void Deinitialize()
        {
            if (_messageBroker != null)
            {
                _messageBroker.RemoveReceiver<IFindAndSelectFolderItemMessage>(OnFindAndSelectFolderItem);
                _messageBroker = null;
            }
            base.Deinitialize();
        }
    }
}
