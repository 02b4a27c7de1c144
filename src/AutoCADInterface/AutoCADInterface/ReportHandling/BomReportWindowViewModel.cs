/*
 * Builds the view model of the report window. From the application settings it reuses or creates
 * and registers a shared database connection and message file, switches the thread culture to the
 * message file's language, and reads the current order into a BomlistParameters object. A
 * ReportControlViewModel receives those parameters and is wrapped in a ReportControlView, which is
 * exposed as SnapIn. The service locator is the shared state: each service is taken from it when
 * present and added when missing, so later windows reuse the same instances. Deinitialize reverses
 * the constructor's effects on this instance by disposing the inner view model, restoring the
 * cultures and unsubscribing from help messages.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

using dorrono.Base;
using dorrono.Data;
using dorrono.Data.Model.Auftragsdaten;
using dorrono.Data.Model.Report;
using dorrono.MVVMHelper;
using dorrono.Translation;

using WPFFramework.HelperClassen;
using WPFFramework.ViewModel.Report;
using WPFFramework.View.Report;

namespace AutoCADInterface
{
    public class BomReportWindowViewModel : ViewModelBaseDisposable
    {
        /// <summary>
        /// Broker shared through the service locator; the constructor subscribes OnStartHelp on it
        /// and Deinitialize removes that subscription again.
        /// </summary>
        private IMessageBroker _messageBroker;
        /// <summary>
        /// Inner report view model, bound as DataContext of SnapIn; Deinitialize disposes it and
        /// clears the field.
        /// </summary>
        private ReportControlViewModel _mainViewModel;
        /// <summary>
        /// Used by Translate; stays null when no message file is registered and no application
        /// settings are available, in which case Translate returns source texts unchanged.
        /// </summary>
        private IMSGFile _msgFile;
        /// <summary>
        /// Thread cultures captured by SetCulture before it replaces them; both stay null when
        /// SetCulture changes nothing, and ResetCulture then leaves the thread untouched.
        /// </summary>
        private CultureInfo _defaultCulture;
        private CultureInfo _defaultUICulture;

        /// <summary>
        /// View that hosts the report control; set once at the end of the constructor, which raises
        /// the change notification itself because the private setter raises none.
        /// </summary>
        public ContentControl SnapIn { get; private set; }

        #region constructor

        public BomReportWindowViewModel()
        {
            #region init

            // Starts with default values; when no settings service is registered it is handed on
            // unfilled, with no order loaded.
            BomlistParameters bomlistParameters = new BomlistParameters();
            // Picks up an already registered message file; it is replaced below only when none was
            // registered.
            ServiceLocator.TryResolve(out _msgFile);
            #endregion
            #region getExistingInfos

            // Everything in this block, including the culture switch and the order lookup, is
            // skipped when no settings service is registered.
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
                    // A login mode above zero selects integrated security; "1" gives true, while
                    // "0" or a value that does not parse keeps false.
                    if (TryParseInvariantCulture((string)appSettings.GetSetting("DB_LOGINMODE"), out int loginMode))
                        integratedSecurity = loginMode > 0;

                    connectedSql = new SQLConnect();
                    connectedSql.Connect(server, database, user, pass, integratedSecurity);
                    ServiceLocator.Add<ISQLConnect>(connectedSql);
                }
                // Runs for both a reused and a newly opened connection.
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
                    // SHOW_MSG_NUMBERS must hold a bool; the unboxing cast fails on null or any
                    // other type.
                    msgFile.ShowMSGNumber = (bool)appSettings.GetSetting("SHOW_MSG_NUMBERS");

                    IGuiStyle gs;
                    // Placeholder replacements are added only when a GUI style service is
                    // registered; style types other than the three handled cases add none.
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
                    // Registration must come before SetCulture, which resolves the message file
                    // from the locator rather than using this local.
                    ServiceLocator.Add<IMSGFile>(msgFile);
                    // This is the only reassignment; a message file found in the locator earlier
                    // was already stored at the top of the constructor.
                    _msgFile = msgFile;
                }
                #endregion

                // Changes the culture of the constructing thread; Deinitialize calls ResetCulture
                // to restore it.
                SetCulture();
                #region order

                Proadmin current = new Proadmin(connectedSql);

                string currentOrderId = appSettings.GetSetting("CURRENT_ORDERID") as string;
                string currentOrder = appSettings.GetSetting("CURRENT_ORDER") as string;
                List<WhereTemplate> where = new List<WhereTemplate>();
                // A non-empty order id takes precedence; the name and type filters are used only
                // when the id setting is null or empty.
                if (!string.IsNullOrEmpty(currentOrderId))
                {
                    where.Add(new WhereTemplate() { ID = "ID", Value = currentOrderId, condition = default(WhereCondition) });
                }
                else
                {
                    // search with name(==current_order) && TYPE == 173
                    where.Add(new WhereTemplate() { ID = "NAME", Value = currentOrder, condition = default(WhereCondition) });
                    where.Add(new WhereTemplate() { ID = "TYPE", Value = 173, condition = default(WhereCondition), type = default(WhereType) });
                }
                // The filters go in as an array: one condition when an id is known, otherwise two.
                current.Read(where.ToArray());

                #endregion

                // A null or whitespace-only order name becomes an empty string, so the parameter
                // is never null here.
                bomlistParameters.CurrentOrder = string.IsNullOrWhiteSpace(currentOrder) ? string.Empty : currentOrder;
                bomlistParameters.CurrentOrderList = new ObservableCollection<Proadmin>();
                // The list holds exactly the one record read above.
                bomlistParameters.CurrentOrderList.Add(current);
                bomlistParameters.ProjectID = 0;
                bomlistParameters.ImosFlag = true;

            }
            #endregion

            // Runs even without application settings, so the help subscription below is always
            // made.
            if (!ServiceLocator.TryResolve(out _messageBroker))
            {
                _messageBroker = new MessageBroker();
                ServiceLocator.Add<IMessageBroker>(_messageBroker);
            }

            // Deinitialize removes this subscription; until then the shared broker keeps a
            // reference to this instance and keeps calling it.
            _messageBroker.AddReceiver<IStartHelpMessage>(OnStartHelp);

            dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.TRACE, "BomReportWindowViewModel.BomReportWindowViewModel(): Before creating ReportControlViewModel");

            // The parameters are set in the initializer, so they are in place before ClearBomTree
            // runs.
            _mainViewModel = new ReportControlViewModel { BomlistParameters = bomlistParameters };

            dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.TRACE, "BomReportWindowViewModel.BomReportWindowViewModel(): After creating ReportControlViewModel");

            _mainViewModel.ClearBomTree();

            dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.TRACE, "BomReportWindowViewModel.BomReportWindowViewModel(): Before creating ReportControlView");

            ReportControlView reportView = new ReportControlView();
            // The view binds to the inner view model, not to this one.
            reportView.DataContext = _mainViewModel;

            dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.TRACE, "BomReportWindowViewModel.BomReportWindowViewModel(): After creating and assigning ReportControlView");

            SnapIn = reportView;
            // SnapIn's private setter raises no notification, so the change is announced here for
            // bindings that are already attached.
            OnPropertyChanged(() => SnapIn);

            dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.TRACE, "BomReportWindowViewModel.BomReportWindowViewModel(): Constructor complete.");

        }

        #endregion

        #region destructor

        /// <summary>
        /// Teardown order: ViewUnloaded, dispose the inner view model, restore the thread cultures,
        /// then unsubscribe from help. The connection, message file and broker registered by the
        /// constructor stay in the locator.
        /// </summary>
        protected override void Deinitialize()
        {
            ViewUnloaded();

            if (this._mainViewModel != null)
            {
                this._mainViewModel.Dispose();
                this._mainViewModel = null;
            }
            ResetCulture();

            if (_messageBroker != null)
            {
                _messageBroker.RemoveReceiver<IStartHelpMessage>(OnStartHelp);
            }
        }

        #endregion

        #region Culture change
        /// <summary>
        /// Switches the current thread's culture and UI culture to the language of the registered
        /// message file but keeps the previous number and date formats. For example, with de-DE
        /// active and an en-US message file the thread becomes en-US yet still writes 1234.5 as
        /// "1234,5". Nothing changes when GetCultureInfo returns null; only a missing message file
        /// is logged as an error.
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
                    // Two separate instances let the culture and the UI culture each take the
                    // formats of their own predecessor.
                    CultureInfo threadUiCulture = new CultureInfo(language.LCID);
                    if (_defaultCulture != null)
                    {
                        dorronoLogging.Log(CoderE.AUTOCADINTERFACE, SeverityE.TRACE, String.Format("Previous <Thread.CurrentThread.CurrentCulture> is \"{0}\" (LCID=0x{1:X4})",
                            _defaultCulture.Name, _defaultCulture.LCID));

                        // Only number and date formats are copied; the name, text comparison and
                        // other settings come from the message file's LCID.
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
        /// Restores the cultures captured by SetCulture on the calling thread, so it only undoes
        /// the switch when Deinitialize runs on the thread that ran the constructor. A culture that
        /// was never captured is left as it is.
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
                // Uses message code 19062; without a message file the fixed source text is shown.
                return Translate(19062, "Reports");
            }
        }

        /// <summary>
        /// Looks up the text by message code in the message file; when none is available the source
        /// text is returned as given.
        /// </summary>
        protected string Translate(int iMSGCode, string sourceText)
        {
            if (_msgFile != null)
                return _msgFile.Translate(iMSGCode, sourceText);
            else
                return sourceText;
        }

        /// <summary>
        /// Opens help for the message's HelpID. A null or empty id falls back to the
        /// CURRENT_HELPCONTENT setting, and when that is also missing the empty id is passed on
        /// unchanged.
        /// </summary>
        public void OnStartHelp(IStartHelpMessage message)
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
            var ih = new WPFFramework.HelperClassen.InterfaceHelp();
            ih.StartHelp(help);
        }

        public void ViewLoded()
        {
        }

        /// <summary>
        /// Has no body; Deinitialize still calls it first.
        /// </summary>
        public void ViewUnloaded()
        {
        }
    }
}
