/*
 * Hosts the element manager control in a window and prepares the shared services it needs. When
 * application settings are available, the constructor reuses or opens a database connection from
 * the DB_* settings, copies the user's group attributes into GUI_* settings, bootstraps the
 * message file, and switches the thread cultures to the message file's language. It then makes
 * sure a message broker exists, subscribes to help requests, and builds the control's view and
 * view model, exposed as SnapIn. OK and Cancel from the control are forwarded as OnCloseWindowOk
 * and OnCloseWindowCancel. Deinitialize undoes the subscriptions, disposes the control view model
 * and restores the saved cultures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using dorrono.Base;
using dorrono.Data;
using dorrono.MVVMHelper;
using dorrono.Data.Model.Basisdaten;
using dorrono.LicenseManager;
using dorrono.Translation;
using WPFFramework.HelperClassen;
using WPFFramework.Services;
using WPFFramework.Services.Message;
using ElementManagerControl.Services.Message;
using ElementManagerControl.Model.HelperClassen;
using EnumConverter = ElementManagerControl.HelperClassen.EnumConverter;
using WPFFramework.Bootstrap.Lib;
using Telerik.Windows.Controls;

namespace AutoCADInterface
{
  /// <summary>
  /// The public SendSelectedItemMessage overloads and the F5 and Ctrl+S commands turn host actions
  /// into broker messages for the hosted control.
  /// </summary>
  public class ElementManagerWindowViewModel : ViewModelBaseDisposable
  {
    /// <summary>
    /// Stays empty unless a message file is registered, in which case it is set through
    /// Translation.Translate.
    /// </summary>
    string _title = string.Empty;

    /// <summary>
    /// The setter raises no change notification, so the title is only picked up reliably because it
    /// is assigned during construction.
    /// </summary>
    public string Title
    {
      get { return _title; }
      set { _title = value; }
    }
    /// <summary>
    /// Filled by the constructor. The key commands use it, and Deinitialize uses it to unsubscribe
    /// from help messages.
    /// </summary>
    IMessageBroker _messageBroker;
    /// <summary>
    /// The login mode is parsed with the invariant culture, and any positive integer selects
    /// Windows login. For example, "1" gives Windows login, while "0", "-1", "abc" or null fall
    /// back to user and password. The result is null when the chosen path lacks required values.
    /// </summary>
    public static ISQLConnect ConnectToDatabase(String db_server, String db_database, String db_user, String db_passwd, String db_loginMode)
    {
      ISQLConnect sqlConnect;

      int iMode;
      if (ViewModelBase.TryParseInvariantCulture(db_loginMode, out iMode)
          && (iMode > 0))
      {
        sqlConnect = ConnectToDatabase_windowsLogin(db_server, db_database);
      }
      else sqlConnect = ConnectToDatabase_userPasswd(db_server, db_database, db_user, db_passwd);

      return sqlConnect;
    }

    /// <summary>
    /// Needs only server and database. Empty credentials are passed together with the integrated
    /// flag. On success the connection is registered globally so that later ServiceLocator lookups
    /// find it; if either value is null or empty, null is returned and nothing is registered.
    /// </summary>
    private static ISQLConnect ConnectToDatabase_windowsLogin(String db_server, String db_database)
    {
      ISQLConnect sqlConnect = null;
      if ((String.IsNullOrEmpty(db_server) == false) && (String.IsNullOrEmpty(db_database) == false))
      {
        sqlConnect = new SQLConnect();
        sqlConnect.Connect(db_server, db_database, String.Empty, String.Empty, true);
        ServiceLocator.AddGlobal<ISQLConnect>(sqlConnect);
      }
      return sqlConnect;
    }

    /// <summary>
    /// All four values must be non-empty. Otherwise null is returned and no connection is
    /// registered.
    /// </summary>
    private static ISQLConnect ConnectToDatabase_userPasswd(String db_server, String db_database, String db_user, String db_passwd)
    {
      ISQLConnect sqlConnect = null;
      if ((String.IsNullOrEmpty(db_server) == false) && (String.IsNullOrEmpty(db_database) == false)
          && (String.IsNullOrEmpty(db_user) == false) && (String.IsNullOrEmpty(db_passwd) == false))
      {
        sqlConnect = new SQLConnect();
        sqlConnect.Connect(db_server, db_database, db_user, db_passwd, false);
        ServiceLocator.AddGlobal<ISQLConnect>(sqlConnect);
      }
      return sqlConnect;
    }

    /// <summary>
    /// Each recognized style type registers the same four placeholder tokens with its own texts,
    /// and any other style type gets no replacements. When the file name or language is empty, null
    /// is returned and the existing global message file stays registered.
    /// </summary>
    public static IMSGFile LoadMsgFile(String msgFileName, String language, String language2, WPFFrameworkStyle.Services.GuiStyleType productType, Boolean showMsgNumbers = false)
    {
      IMSGFile msgFile = null;
      if ((String.IsNullOrEmpty(msgFileName) == false) && (String.IsNullOrEmpty(language) == false))
      {
        msgFile = new dorrono.Translation.MSGFile(msgFileName, language, language2);
        msgFile.ShowMSGNumber = showMsgNumbers;
        switch (productType)
        {
          case WPFFrameworkStyle.Services.GuiStyleType.ixStandard:
            msgFile.AddReplacement("<PRODUCTNAME>", "iX");
            msgFile.AddReplacement("<PRODUCTNAME_2>", "iX");
            msgFile.AddReplacement("<COMPANY>", "imos AG");
            msgFile.AddReplacement("<ORGANIZER>", "iX Organizer");
            break;
          case WPFFrameworkStyle.Services.GuiStyleType.ixArch:
            msgFile.AddReplacement("<PRODUCTNAME>", "iX");
            msgFile.AddReplacement("<PRODUCTNAME_2>", "iX");
            msgFile.AddReplacement("<COMPANY>", "imos AG");
            msgFile.AddReplacement("<ORGANIZER>", "iX Organizer");
            break;
          case WPFFrameworkStyle.Services.GuiStyleType.c2020:
            msgFile.AddReplacement("<PRODUCTNAME>", "2020 Construct");
            msgFile.AddReplacement("<PRODUCTNAME_2>", "Construct");
            msgFile.AddReplacement("<COMPANY>", "2020");
            msgFile.AddReplacement("<ORGANIZER>", "Admin");
            break;
        }

        // Removing first ensures the new instance replaces any earlier registration.
        ServiceLocator.RemoveGlobal<IMSGFile>();
        ServiceLocator.AddGlobal<IMSGFile>(msgFile);
      }

      return msgFile;
    }

    /// <summary>
    /// Reinitializes the existing instance in place, so every holder of this reference sees the new
    /// language. Nothing happens when msgFile is null or the name or language is empty.
    /// </summary>
    public static void ReloadMsgFile(IMSGFile msgFile, String msgFileName, String language, String language2, Boolean showMsgNumbers = false)
    {
      if ((msgFile != null)
          && (String.IsNullOrEmpty(msgFileName) == false) && (String.IsNullOrEmpty(language) == false))
      {
        msgFile.ShowMSGNumber = showMsgNumbers;
        msgFile.ReInitMSGFile(msgFileName, language, language2);
      }
    }

    /// <summary>
    /// Turns the current user's group attributes into GUI_* application settings. Most flags
    /// default to "1", but both inspiration flags default to "0". With a null connection or no
    /// registered settings service, nothing is written.
    /// </summary>
    public static void setUserDependingSettings(ISQLConnect sqlConnect)
    {
      if (sqlConnect != null)
      {
        IApplicationSettings AppSettings = null;
        if (ServiceLocator.TryResolve<IApplicationSettings>(out AppSettings))
        {
          // The value 2 is always overwritten by users.Rights after Read.
          int iRights = 2;

          String sEmPrice = "1";
          String sEmCalc = "1";
          String sOGaCalcTab = "1";
          String sOGaRepBOM = "1";
          String sOGaRepCalc = "1";
          String sOGaRepQuotation = "1";
          String sOGaGridCost = "1";
          String sOGaInspiration = "0";
          String sEmInspiration = "0";
          String sEmWorkflowCenter = "1";
          String sShowAllOrders = "1";

          // An empty DB_USER, for example under Windows login, falls back to the system user
          // reported by the database.
          String userName = AppSettings.GetSetting("DB_USER") as String;
          if (String.IsNullOrEmpty(userName))
          { userName = sqlConnect.SelectSystemUser(); }

          Users users = new Users(sqlConnect);
          users.Read(userName);
          iRights = users.Rights;

          // Group attributes are read only for a positive principle id; otherwise all defaults are
          // kept.
          if (users.Principle_Id > 0)
          {
            IUsersGroupAttributeCollection att = new UsersGroupAttributeCollection(sqlConnect, users.Principle_Id);
            IEnumerable<IUsersGroupAttribute> attColl = att.GetimosDataCollection();
            // Each attribute is compared against every known key, and unknown keys are ignored. If
            // a key repeats, the last value wins: EM_PRICE rows "0" then "1" leave "1".
            foreach (IUsersGroupAttribute attI in attColl)
            {
              // This direct cast throws if the collection yields another implementation of the
              // interface.
              UsersGroupAttribute attUI = (UsersGroupAttribute)attI;

              if (attUI.Attribute == "EM_PRICE")
              { sEmPrice = attUI.AttributeValue; }

              if (attUI.Attribute == "EM_CALC")
              { sEmCalc = attUI.AttributeValue; }

              if (attUI.Attribute == "ORGANIZER_CALCTAB")
              { sOGaCalcTab = attUI.AttributeValue; };

              if (attUI.Attribute == "ORGANIZER_REPORTS_BOM")
              { sOGaRepBOM = attUI.AttributeValue; };

              if (attUI.Attribute == "ORGANIZER_REPORTS_CALC")
              { sOGaRepCalc = attUI.AttributeValue; };

              if (attUI.Attribute == "ORGANIZER_REPORTS_QUOTATION")
              { sOGaRepQuotation = attUI.AttributeValue; };

              if (attUI.Attribute == "ORGANIZER_GRID_COST")
              { sOGaGridCost = attUI.AttributeValue; };

              if (attUI.Attribute == "ORGANIZER_INSPIRATION")
              { sOGaInspiration = attUI.AttributeValue; }

              if (attUI.Attribute == "ELEMENTMANAGER_INSPIRATION")
              { sEmInspiration = attUI.AttributeValue; }

              if (attUI.Attribute == "ELEMENTMANAGER_WORKFLOWCENTER")
              { sEmWorkflowCenter = attUI.AttributeValue; };

              if (attUI.Attribute == "SHOW_ALL_ORDERS")
              { sShowAllOrders = attUI.AttributeValue; };
            }
          }

          // Every flag is written, defaults included, so values left by a previous user are always
          // overwritten.
          AppSettings.SetSetting("GUI_EM_PRICE", sEmPrice, true);
          AppSettings.SetSetting("GUI_EM_CALC", sEmCalc, true);
          AppSettings.SetSetting("GUI_ORGANIZER_CALCTAB", sOGaCalcTab, true);
          AppSettings.SetSetting("GUI_ORGANIZER_REPORTS_BOM", sOGaRepBOM, true);
          AppSettings.SetSetting("GUI_ORGANIZER_REPORTS_CALC", sOGaRepCalc, true);
          AppSettings.SetSetting("GUI_ORGANIZER_REPORTS_QUOTATION", sOGaRepQuotation, true);
          AppSettings.SetSetting("GUI_ORGANIZER_GRID_COST", sOGaGridCost, true);
          AppSettings.SetSetting("GUI_ORGANIZER_INSPIRATION", sOGaInspiration, true);
          AppSettings.SetSetting("GUI_EM_INSPIRATION", sEmInspiration, true);
          AppSettings.SetSetting("GUI_EM_WORKFLOWCENTER", sEmWorkflowCenter, true);
          AppSettings.SetSetting("GUI_SHOW_ALL_ORDERS", sShowAllOrders, true);

          AppSettings.SetSetting("GUI_USER_RIGHTS", iRights, true);
          AppSettings.SetSetting("GUI_USER_PRINCIPLE", users.Principle_Id, true);


          // The range id is stored as text. For example, 7 becomes "7", while 0 or a negative
          // value stores an empty string to clear the setting.
          if (users.Range_Id > 0)
          {
            AppSettings.SetSetting("ORGANIZER_USE_RANGEID", users.Range_Id.ToString(), true);
          }
          else
          {
            AppSettings.SetSetting("ORGANIZER_USE_RANGEID", "", true);
          }
        }
      }
    }

    /// <summary>
    /// The order of steps matters. A connection must exist before the user settings are derived,
    /// and the message file must be bootstrapped before SetCulture and the title, because both
    /// resolve IMSGFile.
    /// </summary>
    public ElementManagerWindowViewModel()
    {
      IApplicationSettings AppSettings = null;
      if (ServiceLocator.TryResolve<IApplicationSettings>(out AppSettings))
      {
        ISQLConnect sqlConnect = null;
        // An already registered connection is reused as is, with no reconnect.
        if (ServiceLocator.TryResolve<ISQLConnect>(out sqlConnect))
        {
          dorronoLogging.Log(CoderE.General,
            SeverityE.Info,
            "Database-Connection found in ServiceLocator - no connect needed");
        }
        else
        {
          using (TimeSpanLog log = new TimeSpanLog("Connect database"))
          {
            String db_server = AppSettings.GetSetting("DB_SERVER") as String;
            String db_database = AppSettings.GetSetting("DB_DATABASE") as String;
            String db_user = AppSettings.GetSetting("DB_USER") as String;
            String db_passwd = AppSettings.GetSetting("DB_PASSWD") as String;
            String db_loginMode = AppSettings.GetSetting("DB_LOGINMODE") as String;
            // This can be null when the settings are incomplete; setUserDependingSettings then
            // writes nothing.
            sqlConnect = ConnectToDatabase(db_server, db_database, db_user, db_passwd, db_loginMode);
          }
        }

        setUserDependingSettings(sqlConnect);

        // A bootstrap failure is logged and swallowed. If no message file results, SetCulture logs
        // an error and leaves the cultures unchanged.
        try
        {
          BootstrapMsgFile bootstrapMsg = new BootstrapMsgFile();
          bootstrapMsg.Start(AppSettings);
        }
        catch (Exception exc)
        {
          dorronoLogging.Log(CoderE.General, exc, null);
        }

        SetCulture();

        // Without a message file the title stays empty.
        if (ServiceLocator.Has<IMSGFile>() == true)
        {
          this.Title = Translation.Translate(24059, "Datenverwaltung");
        }
      }

      //  Cache MessageBroker instance to prevent costly lookups.
      if (ServiceLocator.TryResolve<IMessageBroker>(out _messageBroker) == false)
      {
        // Registering the new broker lets components created later share this same instance.
        _messageBroker = new MessageBroker();
        ServiceLocator.Add<IMessageBroker>(_messageBroker);
      }

      // Removed again in Deinitialize. Without that, the broker would keep calling this instance
      // after teardown.
      _messageBroker.AddReceiver<IStartHelpMessage>(OnStartHelp);

      _mainViewModel = new ElementManagerControl.ViewModel.MainUserControlViewModel();
      ElementManagerControl.View.MainUserControlView view = new ElementManagerControl.View.MainUserControlView();

      // Determine if OK/Cancel integrated in control is visible
      IimosAPIInterface ifInstance = null;
      // The buttons stay visible when the interface is missing or returns null; otherwise its
      // answer is used.
      if (ServiceLocator.TryResolve<IimosAPIInterface>(out ifInstance) == true && ifInstance != null)
      {
        _mainViewModel.IsControlOkCancelVisible = ifInstance.IsEndDialogByDoubleClickEnabled() ?? true;
      }
      else
      {
        _mainViewModel.IsControlOkCancelVisible = true;
      }

      view.DataContext = _mainViewModel;
      // Both handlers are detached in Deinitialize before the view model is disposed.
      _mainViewModel.OnControlOKButtonEvent += mainViewModel_OnOkButtonEvent;
      _mainViewModel.OnControlCancelButtonEvent += mainViewModel_OnCancelButtonEvent;
      this.SnapIn = view;
      // SnapIn has a private setter that raises nothing itself, so the change is announced
      // explicitly.
      OnPropertyChanged(() => this.SnapIn);
    }

    /// <summary>
    /// Builds new cultures from the message file's LCID but copies the number and date formats from
    /// the previous thread cultures. For example, with a previous de-DE culture and an en-US
    /// message file, the culture becomes en-US while decimals and dates keep the de-DE formats.
    /// ResetCulture must run on the same thread, because only the current thread is changed.
    /// </summary>
    private void SetCulture()
    {
      if (ServiceLocator.TryResolve<IMSGFile>(out IMSGFile msgFile) && msgFile != null)
      {
        var culture = msgFile.GetCultureInfo();
        if (culture != null)
        {
          dorronoLogging.Log(CoderE.General, SeverityE.Info, $"Setting <Thread.CurrentThread.CurrentCulture> and <Thread.CurrentThread.CurrentUICulture> to \"{culture.Name}\" (LCID=0x{culture.LCID:X4})...");

          // Remember old cultures for later.
          _defaultCulture = Thread.CurrentThread.CurrentCulture;
          _defaultUICulture = Thread.CurrentThread.CurrentUICulture;

          // new CultureInfo(int) gives a writable instance, which assigning NumberFormat and
          // DateTimeFormat requires.
          var neuCulture = new CultureInfo(culture.LCID);
          var neuUICulture = new CultureInfo(culture.LCID);

          if (_defaultCulture != null)
          {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, $"Previous <Thread.CurrentThread.CurrentCulture> is \"{_defaultCulture.Name}\" (LCID=0x{_defaultCulture.LCID:X4})");

            neuCulture.NumberFormat = _defaultCulture.NumberFormat;
            neuCulture.DateTimeFormat = _defaultCulture.DateTimeFormat;
          }
          if (_defaultUICulture != null)
          {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, $"Previous <Thread.CurrentThread.CurrentUICulture> is \"{_defaultUICulture.Name}\" (LCID=0x{_defaultUICulture.LCID:X4})");

            neuUICulture.NumberFormat = _defaultUICulture.NumberFormat;
            neuUICulture.DateTimeFormat = _defaultUICulture.DateTimeFormat;
          }

          Thread.CurrentThread.CurrentCulture = neuCulture;
          Thread.CurrentThread.CurrentUICulture = neuUICulture;
        }

        // The title is set even when the message file returns no culture.
        this.Title = Translation.Translate(24059, "Datenverwaltung");
      }
      else
      {
        // The default-culture fields stay null in this case, so ResetCulture changes nothing.
        dorronoLogging.Log(CoderE.General, SeverityE.Error, "Can't get <IMSGFile> --> can't set <Thread.CurrentThread.CurrentCulture> and <Thread.CurrentThread.CurrentUICulture>!");
      }
    }

    /// <summary>
    /// Restores only the cultures SetCulture saved. The fields are not cleared, so a second call
    /// sets the same values again.
    /// </summary>
    private void ResetCulture()
    {
      if (_defaultCulture != null)
      {
        dorronoLogging.Log(CoderE.General, SeverityE.Info, $"Setting <Thread.CurrentThread.CurrentCulture> back to \"{_defaultCulture.Name}\" (LCID=0x{_defaultCulture.LCID:X4})");
        Thread.CurrentThread.CurrentCulture = _defaultCulture;
      }
      if (_defaultUICulture != null)
      {
        dorronoLogging.Log(CoderE.General, SeverityE.Info, $"Setting <Thread.CurrentThread.CurrentUICulture> back to \"{_defaultUICulture.Name}\" (LCID=0x{_defaultUICulture.LCID:X4})");
        Thread.CurrentThread.CurrentUICulture = _defaultUICulture;
      }
    }

    /// <summary>
    /// Owned by this instance. It is set to null after disposal in Deinitialize, and the
    /// pinned-status accessors then log an error.
    /// </summary>
    private ElementManagerControl.ViewModel.MainUserControlViewModel _mainViewModel = null;

    /// <summary>
    /// Thread cultures saved before SetCulture replaced them; null until then.
    /// </summary>
    private CultureInfo _defaultCulture = null;
    private CultureInfo _defaultUICulture = null;

    /// <summary>
    /// The control view built in the constructor, with _mainViewModel as its data context.
    /// </summary>
    public ContentControl SnapIn { get; private set; }

    /// <summary>
    /// Returns null and logs an error once Deinitialize has released the control view model.
    /// </summary>
    public bool? GetMainViewModel_PinnedStatus()
    {
      bool? pinnedStatus = null;
      if (dorronoLogging.CheckBool(_mainViewModel != null, CoderE.General, SeverityE.Error, "ElementManagerWindowViewModel.MainViewModel_PinnedStatus.get: _mainViewModel == null"))
      {
        pinnedStatus = _mainViewModel.PinnedStatus;
      }
      return pinnedStatus;
    }

    /// <summary>
    /// The value is dropped with an error log after Deinitialize.
    /// </summary>
    public void SetMainViewModel_PinnedStatus(bool value)
    {
      if (dorronoLogging.CheckBool(_mainViewModel != null, CoderE.General, SeverityE.Error, "ElementManagerWindowViewModel.MainViewModel_PinnedStatus.set: _mainViewModel == null"))
      {
        _mainViewModel.PinnedStatus = value;
      }
    }

    /// <summary>
    /// Raised with the control's callback info when its OK button event fires.
    /// </summary>
    public event EventHandlerOk OnCloseWindowOk;

    public event EventHandlerCancel OnCloseWindowCancel;

    /// <summary>
    /// Teardown entry point for the host. It runs the same sequence as disposal through
    /// Deinitialize.
    /// </summary>
    public void ElementMangerClosing()
    {
      this.Deinitialize();
    }
    /// <summary>
    /// Handlers are detached before Dispose so that no OK or Cancel reaches the host during
    /// teardown. After that the thread cultures are restored and the help subscription is removed.
    /// </summary>
    protected override void Deinitialize()
    {
      this.ViewUnloaded();

      if (_mainViewModel != null)
      {
        _mainViewModel.OnControlOKButtonEvent -= mainViewModel_OnOkButtonEvent;
        _mainViewModel.OnControlCancelButtonEvent -= mainViewModel_OnCancelButtonEvent;
        _mainViewModel.Dispose();
        _mainViewModel = null;
      }

      // Reset of default culture.
      ResetCulture();

      if (_messageBroker != null)
      {
        _messageBroker.RemoveReceiver<IStartHelpMessage>(OnStartHelp);
      }

      base.Deinitialize();
    }

    /// <summary>
    /// Uses the message's HelpID, falling back to the CURRENT_HELPCONTENT setting. If both are
    /// missing, the empty or null id is still passed to StartHelp.
    /// </summary>
    public void OnStartHelp(IStartHelpMessage message)
    {
      IApplicationSettings appSettings = null;
      string helpID = message.HelpID;

      if (String.IsNullOrEmpty(message.HelpID))
      {
        ServiceLocator.TryResolve<IApplicationSettings>(out appSettings);
        if (appSettings != null)
        {
          Object setting = appSettings.GetSetting("CURRENT_HELPCONTENT");
          if (setting != null)
            helpID = setting.ToString();
        }
      }

      InterfaceHelp interfaceHelp = new InterfaceHelp();
      interfaceHelp.StartHelp(helpID);
    }
    /// <summary>
    /// Empty hook. ViewUnloaded is called from Deinitialize.
    /// </summary>
    public void ViewLoded()
    {
    }
    public void ViewUnloaded()
    {
    }
    /// <summary>
    /// Forwards the control's OK to the host; with no subscriber it is ignored.
    /// </summary>
    protected void mainViewModel_OnOkButtonEvent(ElementManagerControl.Model.CallbackItemInfo callbackItemInfo)
    {
      if (OnCloseWindowOk != null)
        OnCloseWindowOk(callbackItemInfo);
    }

    protected void mainViewModel_OnCancelButtonEvent()
    {
      if (OnCloseWindowCancel != null)
        OnCloseWindowCancel();
    }

    /// <summary>
    /// Maps the folder item type to a selection type and delegates. Exceptions from the mapping or
    /// the send are logged and swallowed.
    /// </summary>
    public void SendSelectedItemMessage(String name, EnumShare.FolderItemType type, Boolean supressUebernahme = false)
    {
      try
      {
        EnumShare.SelectedObjItemType itemType = EnumConverter.SelectedItemTypeByFolderItemType(type);
        this.SendSelectedItemMessage(itemType, name, type, supressUebernahme);
      }
      catch (Exception exc)
      {
        dorronoLogging.ImosLog.Log(CoderE.General, exc, null);
      }
    }

    /// <summary>
    /// The broker is resolved on each call instead of using the cached field. The hierarchy
    /// selection is always sent first, then a find-by-name message only when type is not None.
    /// FromExternalCall is set only for a selection other than None, and it is true unless
    /// supressUebernahme is set.
    /// </summary>
    public void SendSelectedItemMessage(EnumShare.SelectedObjItemType selectedItemType, String name, EnumShare.FolderItemType type, Boolean supressUebernahme = false)
    {
      IMessageBroker messageBroker;
      ServiceLocator.TryResolve<IMessageBroker>(out messageBroker);
      if (messageBroker != null)
      {
        SelectedHierarchyItemMessage hitMessage = new SelectedHierarchyItemMessage() { SelectedItem = selectedItemType };
        if (hitMessage.SelectedItem != EnumShare.SelectedObjItemType.None)
        {
          hitMessage.FromExternalCall = !supressUebernahme;
        }
        messageBroker.TryReceive<ISelectedHierarchyItemMessage>(hitMessage);

        if (type != EnumShare.FolderItemType.None)
        {
          FindAndSelectFolderItemMessage faasimessage = new FindAndSelectFolderItemMessage() { Name = name, Type = type };
          messageBroker.TryReceive<IFindAndSelectFolderItemMessage>(faasimessage);
        }
      }
    }

    /// <summary>
    /// Same as the name-based overload, but the folder lookup uses the directory id and is always
    /// sent.
    /// </summary>
    public void SendSelectedItemMessage(EnumShare.SelectedObjItemType selectedItemType, int dirId, Boolean supressUebernahme = false)
    {
      IMessageBroker messageBroker;
      ServiceLocator.TryResolve<IMessageBroker>(out messageBroker);
      if (messageBroker != null)
      {
        SelectedHierarchyItemMessage hitMessage = new SelectedHierarchyItemMessage() { SelectedItem = selectedItemType };
        if (hitMessage.SelectedItem != EnumShare.SelectedObjItemType.None)
        {
          hitMessage.FromExternalCall = !supressUebernahme;
        }
        messageBroker.TryReceive<ISelectedHierarchyItemMessage>(hitMessage);

        FindAndSelectFolderItemMessage faasimessage = new FindAndSelectFolderItemMessage() { DirId = dirId };
        messageBroker.TryReceive<IFindAndSelectFolderItemMessage>(faasimessage);
      }
    }

    /// <summary>
    /// Maps the folder item type, then delegates to the directory-id overload, logging and
    /// swallowing any exception.
    /// </summary>
    public void SendSelectedItemMessage(int dirId, EnumShare.FolderItemType type, Boolean supressUebernahme = false)
    {
      try
      {
        EnumShare.SelectedObjItemType itemType = EnumConverter.SelectedItemTypeByFolderItemType(type);
        this.SendSelectedItemMessage(itemType, dirId, supressUebernahme);
      }
      catch (Exception exc)
      {
        dorronoLogging.ImosLog.Log(CoderE.General, exc, null);
      }
    }

    /// <summary>
    /// Created on first access and reused afterwards, so bindings always get the same instance.
    /// </summary>
    private RelayCommand _keyPressF5;
    public RelayCommand KeyPressF5
    {
      get
      {
        if (_keyPressF5 == null)
        {
          _keyPressF5 = new RelayCommand(KeyPressF5Method);
        }
        return _keyPressF5;
      }
    }
    /// <summary>
    /// The parameter is ignored. F5 only sends a folder tree refresh.
    /// </summary>
    private void KeyPressF5Method(object param)
    {
      if (_messageBroker != null)
      {
        FolderTreeViewRefreshMessage message = new FolderTreeViewRefreshMessage();
        _messageBroker.TryReceive<IFolderTreeViewRefreshMessage>(message);
      }
    }

    private RelayCommand _keyPressCtrlS;
    public RelayCommand KeyPressCtrlS
    {
      get
      {
        if (_keyPressCtrlS == null)
        {
          _keyPressCtrlS = new RelayCommand(KeyPressCtrlSMethod);
        }
        return _keyPressCtrlS;
      }
    }
    /// <summary>
    /// The parameter is ignored. Ctrl+S only sends a button-press message.
    /// </summary>
    private void KeyPressCtrlSMethod(object param)
    {
      if (_messageBroker != null)
      {
        _messageBroker.TryReceive<ICtrlSButtonPressMessage>(new CtrlSButtonPressMessage());
      }
    }

    #region Hilfsroutinen

    /// <summary>
    /// Two nulls are equal, and one null is not. Otherwise the exact runtime types must match
    /// before Equals is called, so a boxed int 1 and a long 1 compare false. An exception thrown by
    /// Equals is logged and yields false.
    /// </summary>
    private static Boolean ObjectsEqual(object obj1, object obj2)
    {
      Boolean retVal = false;

      try
      {
        if (obj1 == null && obj2 == null)
        {
          retVal = true;
        }
        else if (obj1 != null && obj2 != null)
        {
          retVal = obj1.GetType() == obj2.GetType() && obj1.Equals(obj2);
        }
      }
      catch (Exception exc)
      {
        dorronoLogging.Log(CoderE.General, exc, null);
      }
      return retVal;
    }

    #endregion Hilfsroutinen
  }
}
