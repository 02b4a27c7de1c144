/*
 * Builds the view model of a dialog that hosts a cutlist output control. It sets up the shared
 * database connection, message file and thread culture from the application settings, then fills
 * the control's tree, preselects it from the initial value and exposes the control's view as
 * SnapIn. When the control sends an ICutlistOutputCommandMessage through the shared broker, the
 * handler collects the chosen entries into strReturnValue and closes the dialog with a positive
 * result. Help requests open a fixed help id. Deinitialize disposes the control, restores the
 * cultures and removes both broker subscriptions.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;

using dorrono.Base;
using dorrono.Data;
using dorrono.MVVMHelper;
using dorrono.Translation;

using WPFFramework.HelperClassen;
using WPFFramework.Services.Message;
using WPFFramework.View.Report;
using WPFFramework.ViewModel.Report;

using AutoCADInterface.Services.Message;

namespace AutoCADInterface
{
    public class PDTLinkWindowViewModel : ViewModelBaseDisposable
    {
        /// <summary>
        /// View that hosts the cutlist control; stays null when no settings service is registered,
        /// because the whole setup runs inside that check.
        /// </summary>
        public ContentControl SnapIn { get; private set; }
        /// <summary>
        /// Dialog window that OnCutlistOutputCommandMessage closes; when it is null the handler
        /// only collects values.
        /// </summary>
        private PDTLinkWindowView _dlgView;
        private IMessageBroker _messageBroker;
        /// <summary>
        /// Inner view model bound to SnapIn; disposed and cleared in Deinitialize.
        /// </summary>
        private CutlistOutputControlViewModel _mainViewModel;
        private IMSGFile _msgFile;
        /// <summary>
        /// Originals captured by SetCulture for ResetCulture; null when no switch took place.
        /// </summary>
        private CultureInfo _defaultCulture;
        private CultureInfo _defaultUICulture;

        /// <summary>
        /// Comma-separated result built by OnCutlistOutputCommandMessage; it starts empty and is
        /// only ever appended to.
        /// </summary>
        public String strReturnValue = String.Empty;
        /// <summary>
        /// Handed to PreselectTree to mark the initial selection in the tree.
        /// </summary>
        public String strInitValue = String.Empty;

        public PDTLinkWindowViewModel(PDTLinkWindowView _pdtLinkDlgView, String _strInit)
        {
            // Both fields are set before anything else, so they hold their values even when no
            // settings service is registered.
            _dlgView = _pdtLinkDlgView;
            strInitValue = _strInit;
            // An already registered message file is taken here; it is replaced below only when
            // none exists.
            ServiceLocator.TryResolve(out _msgFile);

            IApplicationSettings appSettings = null;
            if (ServiceLocator.TryResolve(out appSettings))
            {

                #region DB connect

                ISQLConnect connectedSql = null;
                // A new connection is opened only when none is registered, and it is then
                // registered so other windows reuse it.
                if (!ServiceLocator.TryResolve(out connectedSql))
                {
                    var server = (string)appSettings.GetSetting("DB_SERVER");
                    var database = (string)appSettings.GetSetting("DB_DATABASE");
                    var user = (string)appSettings.GetSetting("DB_USER");
                    var pass = (string)appSettings.GetSetting("DB_PASSWD");
                    bool integratedSecurity = false;
                    // A login mode greater than zero selects integrated security; "2" gives true,
                    // while "0" or a value that does not parse gives false.
                    if (TryParseInvariantCulture((string)appSettings.GetSetting("DB_LOGINMODE"), out int loginMode))
                        integratedSecurity = loginMode > 0;

                    connectedSql = new SQLConnect();
                    connectedSql.Connect(server, database, user, pass, integratedSecurity);
                    ServiceLocator.Add<ISQLConnect>(connectedSql);
                }
                ElementManagerWindowViewModel.setUserDependingSettings(connectedSql);
                #endregion
                #region msgFile
                IMSGFile msgFile = null;

                if (!ServiceLocator.TryResolve(out msgFile))
                {
                    string strMsgFile = (string)appSettings.GetSetting("MSG_FILE");
                    string lang = (string)appSettings.GetSetting("LANGUAGE");
                    string lang2 = (string)appSettings.GetSetting("LANGUAGE2");
                    msgFile = new MSGFile(strMsgFile, lang, lang2);
                    msgFile.ShowMSGNumber = (bool)appSettings.GetSetting("SHOW_MSG_NUMBERS");

                    IGuiStyle gs;
                    // Without a registered GUI style service, or for any other style type, no
                    // placeholder replacements are added.
                    if (ServiceLocator.TryResolve(out gs))
                    {
                        switch (gs.GetGuiStyleType())
                        {
                            case WPFFrameworkStyle.Services.GuiStyleType.Classic:
                            case WPFFrameworkStyle.Services.GuiStyleType.ClassicInvert:
                                {
                                    msgFile.AddReplacement("<PRODUCTNAME>", "iX");
                                    msgFile.AddReplacement("<PRODUCTNAME_2>", "iX");
                                    msgFile.AddReplacement("<COMPANY>", "Northwind Software");
                                    msgFile.AddReplacement("<ORGANIZER>", "iX Organizer");
                                    break;
                                }
                            case WPFFrameworkStyle.Services.GuiStyleType.Elegant:
                                {
                                    msgFile.AddReplacement("<PRODUCTNAME>", "Contoso Construct");
                                    msgFile.AddReplacement("<PRODUCTNAME_2>", "Construct");
                                    msgFile.AddReplacement("<COMPANY>", "Contoso Design");
                                    msgFile.AddReplacement("<ORGANIZER>", "Admin");
                                    break;
                                }
                        }
                    }
                    // Must be registered before SetCulture, which resolves the message file from
                    // the locator.
                    ServiceLocator.Add<IMSGFile>(msgFile);
                    _msgFile = msgFile;
                }
                #endregion

                // Switches the culture of the constructing thread; Deinitialize restores it.
                SetCulture();

                // The broker and both subscriptions are set up only inside the settings check, so
                // without settings neither handler is ever called.
                if (!ServiceLocator.TryResolve(out _messageBroker))
                {
                    _messageBroker = new MessageBroker();
                    ServiceLocator.Add<IMessageBroker>(_messageBroker);
                }

                _messageBroker.AddReceiver<WPFFramework.HelperClassen.IStartHelpMessage>(OnStartHelp);
                // This subscription lets the dialog close: the handler below reacts to the
                // control's command message by closing _dlgView.
                _messageBroker.AddReceiver<ICutlistOutputCommandMessage>(OnCutlistOutputCommandMessage);

                CutlistOutputControlView cutlistView = new CutlistOutputControlView();
                // Order matters: the tree is filled before PreselectTree applies strInitValue, and
                // FillView receives the view before it is bound as DataContext.
                _mainViewModel = new CutlistOutputControlViewModel(1);
                _mainViewModel.FillTree();
                _mainViewModel.PreselectTree(strInitValue);
                _mainViewModel.FillView(cutlistView);
                cutlistView.DataContext = _mainViewModel;
                this.SnapIn = cutlistView;
                // The private setter raises no notification, so bindings are told here.
                OnPropertyChanged(() => SnapIn);
            }
        }

        /// <summary>
        /// Teardown: ViewUnloaded, dispose the control view model, restore the thread cultures,
        /// then remove both broker subscriptions so the shared broker no longer holds this
        /// instance. The connection and message file stay registered.
        /// </summary>
        protected override void Deinitialize()
        {
            ViewUnloaded();

            if (_mainViewModel != null)
            {
                _mainViewModel.Dispose();
                _mainViewModel = null;
            }

            ResetCulture();

            if (_messageBroker != null)
            {
                _messageBroker.RemoveReceiver<WPFFramework.HelperClassen.IStartHelpMessage>(OnStartHelp);
                _messageBroker.RemoveReceiver<ICutlistOutputCommandMessage>(OnCutlistOutputCommandMessage);
            }
        }

        #region Culture change
        /// <summary>
        /// Takes the language from the message file's LCID and the number and date formats from the
        /// previous thread cultures. For example, with fr-FR active and a de-DE message file the
        /// thread gets a de-DE culture that still uses the fr-FR number format. Nothing changes
        /// when GetCultureInfo returns null; a missing message file is logged as an error.
        /// </summary>
        private void SetCulture()
        {
            IMSGFile msgFile;
            if (ServiceLocator.TryResolve(out msgFile) && msgFile != null)
            {
                CultureInfo language = msgFile.GetCultureInfo();
                if (language != null)
                {
                    dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.TRACE, String.Format("Setting <Thread.CurrentThread.CurrentCulture> and <Thread.CurrentThread.CurrentUICulture> to \"{0}\" (LCID=0x{1:X4})...",
                        language.Name, language.LCID));

                    // Store original cultures for <ResetCulture()>.
                    _defaultCulture = Thread.CurrentThread.CurrentCulture;
                    _defaultUICulture = Thread.CurrentThread.CurrentUICulture;

                    // Set <Thread.CurrentThread.CurrentCulture>.
                    CultureInfo threadCulture = new CultureInfo(language.LCID);
                    // Separate instances let the culture and the UI culture take their formats
                    // from their own predecessors.
                    CultureInfo threadUiCulture = new CultureInfo(language.LCID);
                    if (_defaultCulture != null)
                    {
                        dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.TRACE, String.Format("Previous <Thread.CurrentThread.CurrentCulture> is \"{0}\" (LCID=0x{1:X4})",
                            _defaultCulture.Name, _defaultCulture.LCID));

                        threadCulture.NumberFormat = _defaultCulture.NumberFormat;
                        threadCulture.DateTimeFormat = _defaultCulture.DateTimeFormat;
                    }
                    if (_defaultUICulture != null)
                    {
                        dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.TRACE, String.Format("Previous <Thread.CurrentThread.CurrentUICulture> is \"{0}\" (LCID=0x{1:X4})",
                        _defaultUICulture.Name, _defaultUICulture.LCID));

                        threadUiCulture.NumberFormat = _defaultUICulture.NumberFormat;
                        threadUiCulture.DateTimeFormat = _defaultUICulture.DateTimeFormat;
                    }
                    Thread.CurrentThread.CurrentCulture = threadCulture;
                    Thread.CurrentThread.CurrentUICulture = threadUiCulture;
                    return;
                }
            }
            else
            {
                dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.ERROR, "Can't get <IMSGFile> --> can't set <Thread.CurrentThread.CurrentCulture> and <Thread.CurrentThread.CurrentUICulture>!");
            }
        }

        /// <summary>
        /// Puts back each captured culture on the calling thread; a culture that was never captured
        /// is left alone.
        /// </summary>
        private void ResetCulture()
        {
            if (_defaultCulture != null)
            {
                dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.TRACE, String.Format("Setting <Thread.CurrentThread.CurrentCulture> back to \"{0}\" (LCID=0x{1:X4})",
                    _defaultCulture.Name, _defaultCulture.LCID));

                Thread.CurrentThread.CurrentCulture = _defaultCulture;
            }

            if (_defaultUICulture != null)
            {
                dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.TRACE, String.Format("Setting <Thread.CurrentThread.CurrentUICulture> back to \"{0}\" (LCID=0x{1:X4})",
                    _defaultUICulture.Name, _defaultUICulture.LCID));

                Thread.CurrentThread.CurrentUICulture = _defaultUICulture;
            }
        }
        #endregion

        public string TitleWindow
        {
            get
            {
                // Title from message code 9815; without a message file the source text is shown
                // unchanged.
                return Translate(9815, "Prozessdatenübergabe");
            }
        }

        /// <summary>
        /// Falls back to the source text when no message file is available.
        /// </summary>
        protected string Translate(int iMSGCode, string sourceText)
        {
            if (_msgFile != null)
                return _msgFile.Translate(iMSGCode, sourceText);
            else
                return sourceText;
        }

        /// <summary>
        /// Help opens with the fixed id that is assigned just before StartHelp.
        /// </summary>
        public void OnStartHelp(WPFFramework.HelperClassen.IStartHelpMessage message)
        {
            IApplicationSettings appSettings = null;

            string help = message.HelpID;

            if (string.IsNullOrEmpty(message.HelpID))
            {
                ServiceLocator.TryResolve<IApplicationSettings>(out appSettings);
                if (appSettings != null)
                {
                    var helpSetting = appSettings.GetSetting("CURRENT_HELPCONTENT");
                    if (helpSetting != null)
                        help = helpSetting.ToString();
                }
            }

            //We have to overwrite it for special info
            help = "10059";

            var ih = new WPFFramework.HelperClassen.InterfaceHelp();
            ih.StartHelp(help);
        }

        /// <summary>
        /// Handles the control's command message. In mode 1 it appends every non-empty CfgList
        /// entry to strReturnValue, separated by commas: with an empty strReturnValue and entries
        /// "A", "", "B" the result is "A,B", and with "X" already present it becomes "X,A,B". Any
        /// non-null message, in any mode, then closes the dialog with DialogResult true. A null
        /// message does nothing.
        /// </summary>
        private void OnCutlistOutputCommandMessage(ICutlistOutputCommandMessage message)
        {
            try
            {
                dorronoLogging.Log(CoderE.WPFFRAMEWORK, SeverityE.TRACE, "PDTLinkWindowViewModel OnCutlistOutputCommandMessage Start");
                if (message != null)
                {
                    if (message.iMode == 1)
                    {
                        foreach (String s in message.CfgList)
                        {
                            if (!String.IsNullOrEmpty(s))
                            {
                                // A comma is added only when something precedes it, so no leading
                                // comma appears and empty entries add no separator.
                                if (!String.IsNullOrEmpty(strReturnValue))
                                {
                                    strReturnValue = strReturnValue + ",";
                                }
                                strReturnValue = strReturnValue + s;
                            }
                        }
                    }

                    if (_dlgView != null)
                    {
                        // WPF accepts DialogResult only on a window shown with ShowDialog;
                        // otherwise this throws, the catch below logs it and Close is not reached.
                        _dlgView.DialogResult = true;
                        _dlgView.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, such as a null CfgList in mode 1, are logged and not rethrown; the
                // dialog then stays open.
                dorronoLogging.Log(CoderE.WPFFRAMEWORK, SeverityE.CATASTROPHE, "PDTLinkWindowViewModel OnCutlistOutputCommandMessage Error:" + ex.ToString());
            }
            finally
            {
                dorronoLogging.Log(CoderE.WPFFRAMEWORK, SeverityE.TRACE, "PDTLinkWindowViewModel OnCutlistOutputCommandMessage End");

            }
        }

        public void ViewLoded()
        {
        }

        public void ViewUnloaded()
        {
        }
    }
}
