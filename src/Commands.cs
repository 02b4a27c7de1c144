using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

using Microsoft.Win32;

using EnumShare;
using dorrono.Base;

namespace AutoCADInterface
{
    /// <summary>
    /// Registered for COM under a fixed GUID. ClassInterfaceType.None means no class interface is
    /// generated, so COM clients reach this object only through the members of ICommands. Members
    /// marked ComVisible(false) further down can be called from .NET only.
    /// </summary>
    [ComVisible(true)]
    [Guid("A06CA21F-AF0F-4D18-B69D-3E4C82737B4A")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Commands : ICommands
    {
        /// <summary>
        /// Element manager window of the current run. It is created in initializeElementManager or
        /// ShowElementManagerDialog and set back to null once ShowDialog returns. The OK/Cancel
        /// handlers and ElementManagerWindowSourceInitialized all act on this field, so it must be
        /// assigned before any of them can fire.
        /// </summary>
        private ElementManagerWindowView _view;
        /// <summary>
        /// BOM report window. It is held only while _showBomReport waits on its modal dialog.
        /// _reportView_Closing and BomReportWindowSourceInitialized read it to store and restore
        /// the window placement.
        /// </summary>
        private BomReportWindowView _reportView;
        /// <summary>
        /// Configuration window shown by showcfgDlg. The closing and source-initialized handlers
        /// use it for the CutlistWindowPlacement setting.
        /// </summary>
        private PDTLinkWindowView _cfgView;
        /// <summary>
        /// Order data window of showOrderDataDlg. OrderDataWindowSourceInitialized applies the
        /// stored placement only while this field is non-null.
        /// </summary>
        private ElementManagerControl.View.OrderData.OrderDataMainWindowView _orderDataView;
        /// <summary>
        /// Favourite principle window of showSelectFavoritePrincipleDlg. It is null outside that
        /// dialog, which disables FavoriteWindowSourceInitialized.
        /// </summary>
        private ElementManagerControl.View.OrderData.FavoritePrincipleItemSelectView _favPrincipleView;
        /// <summary>
        /// CAM report window shown by ShowBomReportEx. It is cleared as soon as its dialog returns.
        /// </summary>
        private WPFFramework.View.Report.CamReportWindowView _camReportView;
        /// <summary>
        /// Rebuilt from the persisted ElementManagerControlSettings XML each time the element
        /// manager is initialized. After the dialog, ShowElementManagerEx writes its ToXmlString
        /// result back into user settings.
        /// </summary>
        private ElementManagerControl.HelperClassen.ControlSettingsHelper _controlSettings;
        /// <summary>
        /// Rebuilt from the ElementManagerSplitterValues XML on each initialization and serialized
        /// back after the dialog, in the same way as _controlSettings.
        /// </summary>
        private ElementManagerControl.HelperClassen.SplitterValuesDictionary _splitterValuesDict;
        /// <summary>
        /// Created by CreateBulkInserter and shared by every BulkInserter* method. Each of those
        /// returns 0 while this is still null, so CreateBulkInserter has to run first in a session.
        /// </summary>
        private dorrono.Data.BulkInserter _BulkInserter;
        /// <summary>
        /// Host-supplied key/value parameters. They are created lazily by the first SetParameter
        /// call and copied into the application settings by ReadApplicationSettingsFromIni.
        /// PushServices re-registers them in the ServiceLocator and PopServices reads them back, so
        /// they survive a service scope. OrderKey, FavoriteKey and the results of the order dialogs
        /// also travel through here.
        /// </summary>
        private WPFFramework.HelperClassen.ParameterDictionary _parameterDict;
        /// <summary>
        /// Static, so it is shared by all instances in the process. loadResources builds the WPF
        /// Application, theme and merged dictionaries only while this is false.
        /// </summary>
        private static bool resourcesLoaded;
        /// <summary>
        /// Backing field for InFkt_InitializeElementManagerEx. It is true only while
        /// InitializeElementManagerEx runs, and ReadApplicationSettingsFromIni copies it into the
        /// settings on every call.
        /// </summary>
        private bool _inFkt_InitializeElementManagerEx;

        /// <summary>
        /// Inputs for the next DorronoTool call. The DorronoToolParameter* methods fill it one
        /// entry at a time. DorronoToolWithEmptyServiceDomain clears it at the end, so values do
        /// not leak into the next tool. Tool number 100 reads it but leaves it filled.
        /// </summary>
        private Dictionary<string, object> dorronoToolParameters = new Dictionary<string, object>();
        /// <summary>
        /// Outputs of the most recent tool run. They are cleared before each tool in
        /// DorronoToolWithEmptyServiceDomain and read by the DorronoToolResult* methods, which fall
        /// back to a default for missing or differently typed entries.
        /// </summary>
        private Dictionary<string, object> dorronoToolResults = new Dictionary<string, object>();

        /// <summary>
        /// Win32 SetDllDirectory adds the folder to the search path used by later native library
        /// loads. The parameterless internal overload below passes it the host's bin directory.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern bool SetDllDirectory(string lpPathName);

        #region Private Methods

        /// <summary>
        /// Opens an isolated service scope for one call. If the locator already holds services,
        /// ServiceLocator.PushServices sets them aside and the count is logged. The current
        /// parameter dictionary is then registered again inside the new scope. The returned flag
        /// must reach PopServices so it knows whether there is an outer scope to restore.
        /// InFktWithObject calls this as its enter function and PopServices as its leave function.
        /// </summary>
        private bool PushServices()
        {
            bool retVal = dorrono.MVVMHelper.ServiceLocator.HasServices();
            if (retVal)
            {
                int pushedServices = dorrono.MVVMHelper.ServiceLocator.PushServices();
                dorrono.Base.dorronoLogging.LogFmt(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "ServiceLocator.PushServices() - {0} service(s) pushed", pushedServices);
            }

            // Any older IParameterDictionary registration is removed first, so the Add below never
            // meets an existing entry. When _parameterDict is null, no dictionary is registered in
            // the new scope.
            dorrono.MVVMHelper.ServiceLocator.Remove<WPFFramework.HelperClassen.IParameterDictionary>();

            if (_parameterDict != null)
            {
                dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.HelperClassen.IParameterDictionary>(_parameterDict);
            }

            return retVal;
        }
        /// <summary>
        /// Closes the scope opened by PushServices. With hasServices true it restores the pushed
        /// services; otherwise it removes everything registered during the call. It then reads the
        /// parameter dictionary from whatever scope is now active, so _parameterDict follows the
        /// outer scope and becomes null when that scope has none.
        /// </summary>
        private void PopServices(bool hasServices)
        {
            if (hasServices)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "ServiceLocator had services -> ServiceLocator.PopServices()");
                dorrono.MVVMHelper.ServiceLocator.PopServices();
            }
            else
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "ServiceLocator had no services -> ServiceLocator.RemoveAll()");
                dorrono.MVVMHelper.ServiceLocator.RemoveAll();
            }

            WPFFramework.HelperClassen.IParameterDictionary parameterDict;
            // The as-cast gives null when the registered object is some other IParameterDictionary
            // implementation, and in that case the field is cleared as well.
            if (dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.HelperClassen.IParameterDictionary>(out parameterDict))
            {
                _parameterDict = parameterDict as WPFFramework.HelperClassen.ParameterDictionary;
            }
            else
            {
                _parameterDict = null;
            }
        }

        #endregion
        #region ICommands Models

        /// <summary>
        /// Single mutable record of which item to select when the element manager opens and which
        /// item was chosen when it closed. ShowElementManagerEx registers this same object as
        /// ISelectedItemInfo, so the view model sees the host's choice and writes into the same
        /// record.
        /// </summary>
        private ElementManagerControl.Services.ISelectedItemInfo _selectedItemInfo = new ElementManagerControl.Services.SelectedItemInfo();

        /// <summary>
        /// These private properties only forward to _selectedItemInfo. Every write is therefore
        /// visible at once to the registered ISelectedItemInfo service.
        /// </summary>
        private string ItemName { get { return _selectedItemInfo.ItemName; } set { _selectedItemInfo.ItemName = value; } }
        private FolderItemType ItemType { get { return _selectedItemInfo.ItemType; } set { _selectedItemInfo.ItemType = value; } }
        private int? ItemDirId { get { return _selectedItemInfo.ItemDirId; } set { _selectedItemInfo.ItemDirId = value; } }
        private EnumShare.SelectedObjItemType? ContentType { get { return _selectedItemInfo.ContentType; } set { _selectedItemInfo.ContentType = value; } }
        private IntPtr? ParentHwnd { get { return _selectedItemInfo.ParentHwnd; } set { _selectedItemInfo.ParentHwnd = value; } }

        /// <summary>
        /// Name of the calling host module, set through SetCallingArxName.
        /// GetDorronoAPIAutoCadInterface uses it to construct the host interface when the locator
        /// has none.
        /// </summary>
        private string _callingArxName = null;
        public string CallingArxName
        {
            // Returns the stored name, or reads the ArxName value under the current user's GLOBAL
            // registry key when none was set. The registry result is not cached, so every read
            // repeats the lookup while the field is empty. A missing key or value is logged, and
            // the stored null or empty string comes back.
            get
            {
                string retVal = this._callingArxName;

                if (string.IsNullOrEmpty(retVal))
                {
                    using (RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\dorrono AG\GLOBAL"))
                    {
                        // The block runs only when CheckBool passes on the condition. The text
                        // names the failure case and is logged at Error severity when the key
                        // cannot be opened.
                        if (dorrono.Base.dorronoLogging.CheckBool((regKey != null), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Error, @"CallingArxName.get: RegKey <HKEY_CURRENT_USER\Software\dorrono AG\GLOBAL> is null"))
                        {
                            var regValue = regKey.GetValue("ArxName");
                            if (dorrono.Base.dorronoLogging.CheckBool((regValue != null), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Error, @"CallingArxName.get: RegValue <HKEY_CURRENT_USER\Software\dorrono AG\GLOBAL\ArxName> is null"))
                            {
                                retVal = regValue.ToString();
                            }
                            regKey.Close();
                        }
                    }
                }

                return retVal;
            }
            // Ignores blank names and names equal to the current one, ignoring case. For example,
            // with "X" stored, setting "x" changes nothing while setting "Y" replaces it. On a
            // real change, a registered global host interface is removed only if it is the
            // AutoCAD-backed implementation. Then GetDorronoAPIAutoCadInterface builds a new one
            // for the new name. Any other registered implementation, such as the one LoadDorrono
            // adds, is kept and will still be resolved.
            private set
            {
                if (!string.IsNullOrWhiteSpace(value) &&
                    (string.IsNullOrWhiteSpace(_callingArxName) ||
                     !this._callingArxName.Equals(value, StringComparison.InvariantCultureIgnoreCase)))
                {
                    this._callingArxName = value;

                    WPFFramework.Services.IimosAPIInterface dorronoInterface = null;
                    // Only the AutoCAD-backed implementation is tied to the module name, which is
                    // why the type test guards the RemoveGlobal call.
                    if (dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.Services.IimosAPIInterface>(out dorronoInterface))
                    {
                        if ((dorronoInterface as WPFFramework.Services.dorronoAPIAutoCadInterface) != null)
                        {
                            dorrono.MVVMHelper.ServiceLocator.RemoveGlobal<WPFFramework.Services.IimosAPIInterface>();
                        }
                    }

                    GetDorronoAPIAutoCadInterface();
                }
            }
        }

        /// <summary>
        /// Selects by name and folder type. Dir id and content type are cleared in finally, so
        /// initializeElementManager reaches its name/type branch. A null name or an undefined type
        /// makes the method return false, but the valid half is still stored. For example, (null,
        /// valid type) keeps the previous ItemName and sets the new type.
        /// </summary>
        public bool SetItemToBeSelectedInitially(string itemName, int itemType)
        {
            bool retVal = true;

            try
            {
                if (itemName != null)
                {
                    ItemName = string.Copy(itemName);
                }
                else
                {
                    retVal = false;
                }

                // Enum.IsDefined accepts only numbers that are themselves named members, so
                // ItemType is never set to an unnamed or combined value from a COM caller.
                if (Enum.IsDefined(typeof(FolderItemType), itemType))
                {
                    ItemType = (FolderItemType)Enum.ToObject(typeof(FolderItemType), itemType);
                }
                else
                {
                    retVal = false;
                }
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);

                retVal = false;
            }
            finally
            {
                ContentType = null;
                ItemDirId = null;
            }

            return retVal;
        }
        /// <summary>
        /// Selects by directory id and folder type. The name and content type are cleared so
        /// initializeElementManager takes the dir-id/type branch, as long as the type is not None.
        /// The dir id is stored even when the type is rejected and false is returned.
        /// </summary>
        public bool SetItemToBeSelectedInitiallyByDirIdAndType(int itemDirId, int itemType)
        {
            bool retVal = true;

            try
            {
                ItemDirId = itemDirId;

                if (Enum.IsDefined(typeof(FolderItemType), itemType))
                {
                    ItemType = (FolderItemType)Enum.ToObject(typeof(FolderItemType), itemType);
                }
                else
                {
                    retVal = false;
                }
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);

                retVal = false;
            }
            finally
            {
                ItemName = null;
                ContentType = null;
            }

            return retVal;
        }
        /// <summary>
        /// Selects by directory id and content type, the combination initializeElementManager
        /// checks first. ItemName is cleared and ItemType reset to None in finally, whatever the
        /// outcome.
        /// </summary>
        public bool SetItemToBeSelectedInitiallyByDirIdAndContentType(int itemDirId, int contentType)
        {
            bool retVal = true;

            try
            {
                ItemDirId = itemDirId;

                if (Enum.IsDefined(typeof(SelectedObjItemType), contentType))
                {
                    ContentType = (SelectedObjItemType)Enum.ToObject(typeof(SelectedObjItemType), contentType);
                }
                else
                {
                    retVal = false;
                }
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);

                retVal = false;
            }
            finally
            {
                ItemName = null;
                ItemType = FolderItemType.None;
            }

            return retVal;
        }
        /// <summary>
        /// Resets all four selection fields, so the next initializeElementManager sends the
        /// empty-selection message. ParentHwnd is not touched and keeps owning the next window.
        /// </summary>
        public void ClearItemToBeSelectedInitially()
        {
            try
            {
                ItemName = null;
                ItemType = FolderItemType.None;
                ItemDirId = null;
                ContentType = null;
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }
        }
        
        // Parameterdictionary
        public bool GetParameterString(string key, out string value)
        {
            // The typed getters and setters give COM callers fixed signatures over one object
            // dictionary. A get succeeds only when the stored object is of the requested type. A
            // value set through SetParameterInt is therefore not returned by GetParameterUInt or
            // GetParameterDouble.
            return TryGetParameter<string>(key, out value);
        }
        public void SetParameterString(string key, string value)
        {
            SetParameter(key, value);
        }
        public bool GetParameterInt(string key, out int value)
        {
            return TryGetParameter<int>(key, out value);
        }
        public void SetParameterInt(string key, int value)
        {
            SetParameter(key, value);
        }
        public bool GetParameterUInt(string key, out uint value)
        {
            return TryGetParameter<uint>(key, out value);
        }
        public void SetParameterUInt(string key, uint value)
        {
            SetParameter(key, value);
        }
        public bool GetParameterDouble(string key, out double value)
        {
            return TryGetParameter<double>(key, out value);
        }
        public void SetParameterDouble(string key, double value)
        {
            SetParameter(key, value);
        }
        /// <summary>
        /// Returns false with value at its default when there is no dictionary, the key is absent
        /// or the stored object is not a T. For example, an int 5 stored under "X" and read as
        /// double gives false and 0.0, because 'is' applies no numeric conversion. For strings the
        /// default is null, not an empty string. Exceptions are logged and reported as false.
        /// </summary>
        private bool TryGetParameter<T>(string key, out T value)
        {
            bool retVal = false;
            value = default;

            try
            {
                if (_parameterDict != null)
                {
                    object dictValue;
                    // Both conditions have to hold; a present key with a value of another type
                    // counts as not found.
                    retVal = _parameterDict.TryGetValue(key, out dictValue) && dictValue is T;
                    if (retVal)
                    {
                        value = (T)dictValue;
                    }
                }
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }

            return retVal;
        }
        /// <summary>
        /// Creates the dictionary on the first write. Apart from PopServices, this is the only
        /// place _parameterDict comes into being.
        /// </summary>
        private void SetParameter(string key, object value)
        {
            try
            {
                if (_parameterDict == null)
                {
                    _parameterDict = new WPFFramework.HelperClassen.ParameterDictionary();
                }
                // The indexer overwrites an existing key instead of throwing, so the last Set*
                // call for a key wins, along with its type.
                _parameterDict[key] = value;
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }
        }
        /// <summary>
        /// Removes one key. When no dictionary exists, an error is logged and nothing else happens.
        /// </summary>
        public void RemoveParameter(string key)
        {
            try
            {
                if (dorrono.Base.dorronoLogging.CheckBool((_parameterDict != null), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Error, @"Commands.RemoveParameter(string): _parameterDict == null"))
                {
                    _parameterDict.Remove(key);
                }
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }
        }
        /// <summary>
        /// Empties and drops the dictionary, so the next SetParameter starts a new one. A
        /// registration of the old object in the locator is not touched here, but the next
        /// PushServices removes it and registers nothing in its place while the field is null.
        /// </summary>
        public void ClearParameters()
        {
            try
            {
                if (_parameterDict != null)
                {
                    _parameterDict.Clear();
                    _parameterDict = null;
                }
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }
        }

        /// <summary>
        /// Reports the item stored by viewModel_OnCloseWindowOk after an OK close, or otherwise
        /// whatever the last SetItemToBeSelected* call left. It returns false with an empty name
        /// when no name is set, yet still returns the current type. On an exception the name is
        /// empty and the type is -1.
        /// </summary>
        public bool GetLastSelectedItem(out string itemName, out int itemType)
        {
            bool retVal = false;

            try
            {
                // Success depends on the name alone; a type of None with a name still counts as
                // found.
                retVal = (ItemName != null);
                itemName = retVal ? string.Copy(ItemName) : string.Empty;
                itemType = (int)ItemType;
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
                itemName = string.Empty;
                itemType = -1;
            }

            return retVal;
        }
        /// <summary>
        /// initializeElementManager uses this handle as the WPF owner of the element manager
        /// window. It stays in effect for every later run until ClearParentHwnd.
        /// </summary>
        public void SetParentHwnd(IntPtr handle)
        {
            ParentHwnd = handle;
        }
        public void ClearParentHwnd()
        {
            ParentHwnd = null;
        }
        /// <summary>
        /// Stores the host-supplied existence value for a dongle feature in DongleHelperClass's
        /// cache, where later FeatureIdExists calls read it. Ids that are not named
        /// HardlockFeatureId members are ignored without a log entry.
        /// </summary>
        public void KeepHardlockFeature(int featureID, int exists)
        {
            if (Enum.IsDefined(typeof(WPFFramework.Services.HardlockFeatureId), featureID))
            {
                WPFFramework.HelperClassen.DongleHelperClass.SetCachedFeature((WPFFramework.Services.HardlockFeatureId)Enum.ToObject(typeof(WPFFramework.Services.HardlockFeatureId), featureID), exists);
            }
        }

        /// <summary>
        /// Returns 1 when the view model's static connect helper returns a connection object and 0
        /// when it returns null. The connection itself is not kept by this method.
        /// </summary>
        public int ConnectToDatabase(string db_server, string db_database, string db_user, string db_passwd, string db_loginMode)
        {
            if (ElementManagerWindowViewModel.ConnectToDatabase(db_server, db_database, db_user, db_passwd, db_loginMode) == null)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Passes the GUI style type, or the enum default when no style can be found, together with
        /// showMsgNumbers turned into a bool where any non-zero value counts as true. Returns 1
        /// when a message file object comes back, otherwise 0.
        /// </summary>
        public int LoadMsgFile(string msgFileName, string language, string language2, int showMsgNumbers)
        {
            WPFFramework.HelperClassen.IGuiStyle guiStyle = GetGuiStyle();
            // GetGuiStyle may itself create the host interface and register a style, so this line
            // can add services to the locator.
            WPFFrameworkStyle.Services.GuiStyleType guiStyleType = guiStyle?.GetGuiStyleType() ?? default(WPFFrameworkStyle.Services.GuiStyleType);
            if (ElementManagerWindowViewModel.LoadMsgFile(msgFileName, language, language2, guiStyleType, showMsgNumbers != 0) != null)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Points the native DLL search path at the host's bin directory. It returns false without
        /// any change when no host interface is registered; otherwise it returns the Win32 result.
        /// </summary>
        internal static bool SetDllDirectory()
        {
            bool retVal = false;

            WPFFramework.Services.IimosAPIInterface dorronoInterface;
            if (dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.Services.IimosAPIInterface>(out dorronoInterface))
            {
                retVal = SetDllDirectory(dorronoInterface.GetDorronoBinDirectory());
            }

            return retVal;
        }
        #endregion

        /// <summary>
        /// Sets the log file name for this assembly's logging. Then, while the UpgradeSettings flag
        /// is true, it migrates user settings once: ApplicationSettingsBase.Upgrade copies values
        /// from a previous version's settings, the flag is cleared and the result is saved, so
        /// later instances skip this.
        /// </summary>
        public Commands()
        {
            dorrono.Base.dorronoLogging.FileName = "ElementManager";

            // Copy from Old-Settingsfile to Settingsfile
            if (Properties.Settings.Default.UpgradeSettings)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeSettings = false;
                Properties.Settings.Default.Save();
            }
        }

        #region ElementManager

        // Show ElementManagerWindow
        public int ShowElementManager(bool supressUebernahme = false)
        {
            // Opens the element manager with Guid.Empty as the host instance id, which
            // ShowElementManagerEx stores under the "ID" setting.
            return ShowElementManagerEx(Guid.Empty, supressUebernahme);
        }

        #region Properties

        /// <summary>
        /// Host directories captured by InitForReport, InitForIfurn, CalculateOrder and
        /// SaveCmsIncident. FormatPath substitutes them for the &lt;SYS&gt;, &lt;TEMP&gt;,
        /// &lt;DORRONO&gt; and &lt;CONFIG&gt; placeholders. A path formatted before any of those
        /// methods has run gets empty strings in place of its placeholders.
        /// </summary>
        private string sysPath = string.Empty;
        private string tempPath = string.Empty;
        private string dorronoPath = string.Empty;
        private string cfgPath = string.Empty;

        #endregion

        #region Internal Methods

        /// <summary>
        /// Refreshes settings on every call, but builds the WPF resources only on the first call in
        /// the process. The first call ensures an Application exists, sets explicit shutdown,
        /// applies the Telerik theme and the GUI style chosen by scale, style type and theme, and
        /// merges the two data-template dictionaries that the views depend on.
        /// </summary>
        private void loadResources()
        {
            // This runs before the once-only check, so every caller also gets current host values
            // written into the shared settings.
            dorrono.MVVMHelper.IApplicationSettings settings = this.ReadApplicationSettingsFromIni();

            // The flag is set before the work begins. If anything below throws, later calls will
            // not try again.
            if (!resourcesLoaded)
            {
                resourcesLoaded = true;
                dorrono.Base.TimeSpanLog.TimeLog("Start LoadingResources Styles dictionaries");
                DateTime start = DateTime.Now;

                System.Windows.Application app = System.Windows.Application.Current;
                // A host process need not have a WPF Application. One is created so that
                // Application.Resources exists for the merged dictionaries and styles.
                if (app == null)
                {
                    app = new System.Windows.Application();
                }

                // With the default OnLastWindowClose mode, closing the first dialog would shut the
                // Application down. A WPF Application cannot be created twice in one AppDomain, so
                // later dialogs depend on it staying alive.
                app.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;

                WPFFrameworkStyle.Services.GuiStyleType guiStyleType = default(WPFFrameworkStyle.Services.GuiStyleType);
                WPFFramework.HelperClassen.IGuiStyle guiStyle;
                if (dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.HelperClassen.IGuiStyle>(out guiStyle))
                {
                    guiStyleType = guiStyle.GetGuiStyleType();
                }

                Telerik.Windows.Controls.StyleManager.ApplicationTheme = new Telerik.Windows.Controls.Windows8Theme();

                // Current culture and UI culture are logged as name plus four-digit hex LCID, for
                // example "en-US" (LCID=0x0409), or <null>.
                string parentThreadCulture = (System.Threading.Thread.CurrentThread.CurrentCulture == null) ? "<null>" :
                                             string.Format("\"{0}\" (LCID=0x{1:X4})", System.Threading.Thread.CurrentThread.CurrentCulture.Name, System.Threading.Thread.CurrentThread.CurrentCulture.LCID);
                string parentThreadUICulture = (System.Threading.Thread.CurrentThread.CurrentUICulture == null) ? "<null>" :
                                               string.Format("\"{0}\" (LCID=0x{1:X4})", System.Threading.Thread.CurrentThread.CurrentUICulture.Name, System.Threading.Thread.CurrentThread.CurrentUICulture.LCID);
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("loadResources(): <Thread.CurrentThread.CurrentCulture> is {0}; <Thread.CurrentThread.CurrentUICulture> is {1}", parentThreadCulture, parentThreadUICulture));

                // Defaults are scale 1 and theme 0 when the settings lack a value.
                // ReadApplicationSettingsFromIni always stores both as boxed ints when a host
                // interface exists, which the unboxing casts below rely on.
                int scaleStyle = 1;
                int themeStyle = 0;
                if (settings != null)
                {
                    // GUI_SCALE
                    object settingValue;
                    settingValue = settings.GetSetting("GUI_SCALE");
                    if (settingValue != null)
                    {
                        scaleStyle = (int)settingValue;
                    }

                    // GUI_THEME
                    settingValue = settings.GetSetting("GUI_THEME");
                    if (settingValue != null)
                    {
                        themeStyle = (int)settingValue;
                    }
                }

                // Initializes the style from the application, scale, style type and theme chosen
                // above. The two data-template dictionaries are merged right after it.
                new WPFFrameworkStyle.Services.GuiStyleService().InitStyle(app, scaleStyle, guiStyleType, themeStyle);

                // The relative pack URIs point to component resources in the ElementManagerControl
                // and WPFFramework assemblies. Merging them into the Application resources lets
                // every window opened later resolve those templates.
                System.Windows.ResourceDictionary dict_elementManagerControlResource = new System.Windows.ResourceDictionary();
                System.Windows.ResourceDictionary dict_wpfFrameworkResource = new System.Windows.ResourceDictionary();
                dict_elementManagerControlResource.Source = new Uri("/ElementManagerControl;component/Resources/DataTemplateResourceDictionary.xaml", UriKind.RelativeOrAbsolute);
                dict_wpfFrameworkResource.Source = new Uri("/WPFFramework;component/Resources/DataTemplateResourceDictionary.xaml", UriKind.RelativeOrAbsolute);
                app.Resources.MergedDictionaries.Add(dict_elementManagerControlResource);
                app.Resources.MergedDictionaries.Add(dict_wpfFrameworkResource);

                TimeSpan span = DateTime.Now - start;
                dorrono.Base.TimeSpanLog.TimeLog(string.Format("End LoadingResources Styles dictionaries {0}", span.TotalMilliseconds));
            }
        }

        /// <summary>
        /// Enter function for InFktWithObject. It copies the User and Password entries of the ini
        /// section into IFURN_USER and IFURN_PASSWORD before a dialog runs. Empty ini values are
        /// skipped, so existing settings are not blanked. It needs a registered
        /// IApplicationSettings, which ReadApplicationSettingsFromIni provides.
        /// </summary>
        private void ReadIfurnUserPasswordFromIni(WPFFramework.Services.dorronoCfgInterface iniFile)
        {
            if (dorrono.Base.dorronoLogging.CheckBool((iniFile != null), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Critical, @"Commands.ReadIfurnUserPasswordFromIni(IApplicationSettings): iniFile == <null>"))
            {
                dorrono.MVVMHelper.IApplicationSettings settings;
                if (dorrono.Base.dorronoLogging.CheckBool(dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IApplicationSettings>(out settings) && (settings != null), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Critical, @"Commands.ReadIfurnUserPasswordFromIni(IApplicationSettings): Can't get <IApplicationSettings> from ServiceLocator!"))
                {
                    string strValue;

                    // Both the null-ini guard and the settings guard log at Critical severity and
                    // skip the copy when they fail.
                    strValue = iniFile.IniReadValue("iFURN", "User");
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        settings.SetSetting("IFURN_USER", strValue);
                    }

                    strValue = iniFile.IniReadValue("iFURN", "Password");
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        settings.SetSetting("IFURN_PASSWORD", strValue);
                    }
                }
            }
        }

        /// <summary>
        /// Leave function paired with ReadIfurnUserPasswordFromIni. After the dialog it writes
        /// IFURN_USER and IFURN_PASSWORD back into the same ini keys whenever the settings hold a
        /// value, so changes made during the dialog end up in the file. A null setting leaves the
        /// ini entry as it was.
        /// </summary>
        private void WriteIfurnUserPasswordToIni(WPFFramework.Services.dorronoCfgInterface iniFile)
        {
            if (dorrono.Base.dorronoLogging.CheckBool((iniFile != null), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Critical, @"Commands.ReadIfurnUserPasswordFromIni(IApplicationSettings): iniFile == <null>"))
            {
                dorrono.MVVMHelper.IApplicationSettings settings;
                if (dorrono.Base.dorronoLogging.CheckBool(dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IApplicationSettings>(out settings) && (settings != null), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Critical, @"Commands.ReadIfurnUserPasswordFromIni(IApplicationSettings): Can't get <IApplicationSettings> from ServiceLocator!"))
                {
                    object settingValue;

                    settingValue = settings.GetSetting("IFURN_USER");
                    if (settingValue != null)
                    {
                        iniFile.IniWriteValue("iFURN", "User", settingValue.ToString());
                    }

                    settingValue = settings.GetSetting("IFURN_PASSWORD");
                    if (settingValue != null)
                    {
                        iniFile.IniWriteValue("iFURN", "Password", settingValue.ToString());
                    }
                }
            }
        }
        #endregion external Interfaces

        /// <summary>
        /// Main modal entry point. Inside a pushed service scope it registers the shared selection
        /// record, stores the host instance id under "ID", loads resources, builds the view and
        /// view model and shows the dialog. It then persists control settings, splitter values and
        /// image-grid visibility. Returns 1 for OK and 0 for Cancel, or -1 when the result is null
        /// or a step throws. Exceptions are logged, not rethrown.
        /// </summary>
        public int ShowElementManagerEx(Guid id, bool supressUebernahme = false)
        {
            int retVal = -1;

            // PushServices runs now and PopServices(result) runs on dispose. Everything registered
            // during the call is dropped even when an exception leaves the inner block.
            using (dorrono.Base.InFktWithObject<bool> inFkt = new dorrono.Base.InFktWithObject<bool>(PushServices, PopServices))
            {
                bool hasServices = inFkt.Object;

                // Registered only when absent, so an ISelectedItemInfo supplied by a caller wins.
                // It is removed again before the scope closes.
                if (!dorrono.MVVMHelper.ServiceLocator.Has<ElementManagerControl.Services.ISelectedItemInfo>())
                {
                    dorrono.MVVMHelper.ServiceLocator.Add<ElementManagerControl.Services.ISelectedItemInfo>(_selectedItemInfo);
                }

                // Ensures the host interface exists before the settings are read, because
                // ReadApplicationSettingsFromIni fills host values only when it resolves one.
                GetDorronoAPIAutoCadInterface();
                dorrono.MVVMHelper.IApplicationSettings settings = ReadApplicationSettingsFromIni();
                // The settings object comes from ReadApplicationSettingsFromIni, which resolves a
                // registered instance or creates and registers one.
                settings.SetSetting("ID", id);

                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("Element Manager WPF (Guid={0}) started...", id.ToString("N")));
                dorrono.Base.TimeSpanLog.ResetTimeLog();
                dorrono.Base.TimeSpanLog.TimeLog("Start ShowElementManagerEx");

                if (hasServices)
                {
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "ServiceLocator has services -> ServiceLocator.PushServices()");
                }

                try
                {
                    // The ini read/write pair wraps only the dialog part. The write-back runs on
                    // dispose, also after an exception inside, before the catch below logs it.
                    using (new dorrono.Base.InFktWithObject<WPFFramework.Services.dorronoCfgInterface>(ReadIfurnUserPasswordFromIni, WriteIfurnUserPasswordToIni, new WPFFramework.Services.dorronoCfgInterface()))
                    {
                        // Resources must be in place before the view is constructed, since its
                        // templates come from the merged dictionaries.
                        loadResources();

                        ElementManagerWindowViewModel viewModel;
                        initializeElementManager(settings, hasServices, out viewModel, supressUebernahme);

                        dorrono.Base.TimeSpanLog.TimeLog("Start ElementManagerWindowView.ShowDialog");
                        // ShowDialog blocks until the view model's OK or Cancel event sets
                        // DialogResult and closes the window. Closing the window any other way
                        // makes ShowDialog return false.
                        bool? dialogResult = _view.ShowDialog();
                        dorrono.Base.TimeSpanLog.TimeLog("End ElementManagerWindowView.ShowDialog");

                        // A dialog result always maps to 1 or 0; retVal stays -1 only when the
                        // result is null.
                        if (dialogResult.HasValue)
                        {
                            retVal = dialogResult.Value ? 1 : 0;
                        }

                        // The view model is disposed before persisting. The values saved below
                        // come from _controlSettings, _splitterValuesDict and the settings object,
                        // not from the view model.
                        viewModel.Dispose();
                        _view = null;
                        viewModel = null;

                        // A null XML string leaves the previously stored user setting unchanged.
                        string xmlString = _controlSettings.ToXmlString();
                        if (xmlString != null)
                        {
                            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Setting property \"ElementManagerControlSettings\"...");
                            Properties.Settings.Default.ElementManagerControlSettings = xmlString;
                        }

                        xmlString = _splitterValuesDict.ToXmlString();
                        if (xmlString != null)
                        {
                            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Setting property \"ElementManagerSplitterValues\"...");
                            Properties.Settings.Default.ElementManagerSplitterValues = xmlString;
                        }

                        if (settings != null)
                        {
                            object settingValue = settings.GetSetting("IS_IMAGE_GRID_VISIBLE");
                            if (settingValue != null)
                            {
                                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Setting property \"IsImageGridVisible\"...");
                                // The value is unboxed as bool. initializeElementManager seeds it
                                // from the stored property, so it is present after each run unless
                                // something removes it.
                                Properties.Settings.Default.IsImageGridVisible = (bool)settingValue;
                            }
                        }

                        dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Saving property settings...");
                        // One Save writes the placement stored by _view_Closing together with the
                        // control, splitter and grid values.
                        Properties.Settings.Default.Save();
                    }
                }
                catch (Exception exc)
                {
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Critical, string.Format("Element Manager WPF (Guid={0}) ERROR:", id.ToString("N")));
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
                }
                finally
                {
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("...Element Manager WPF (Guid={0}) finished.", id.ToString("N")));
                }

                // Removes the selection record from the scope. The same object stays in
                // _selectedItemInfo for GetLastSelectedItem.
                dorrono.MVVMHelper.ServiceLocator.Remove<ElementManagerControl.Services.ISelectedItemInfo>();
            }

            return retVal;
        }

        /// <summary>
        /// Mirrors the flag between the field and the INFKT_INITIALIZEELEMENTMANAGEREX setting. The
        /// getter refreshes the field from the setting when one is registered and present. The
        /// setter writes the field first and then the setting when settings can be resolved.
        /// </summary>
        private bool InFkt_InitializeElementManagerEx
        {
            get
            {
                dorrono.MVVMHelper.IApplicationSettings settings = null;
                if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IApplicationSettings>(out settings))
                {
                    object settingValue = settings.GetSetting("INFKT_INITIALIZEELEMENTMANAGEREX");
                    if (settingValue != null)
                    {
                        _inFkt_InitializeElementManagerEx = (bool)settingValue;
                    }
                }

                return _inFkt_InitializeElementManagerEx;
            }
            set
            {
                _inFkt_InitializeElementManagerEx = value;

                dorrono.MVVMHelper.IApplicationSettings settings = null;
                if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IApplicationSettings>(out settings))
                {
                    settings.SetSetting("INFKT_INITIALIZEELEMENTMANAGEREX", _inFkt_InitializeElementManagerEx);
                }
            }
        }

        /// <summary>
        /// Prepares the element manager without showing it. It loads the listed assemblies,
        /// constructs one RadRibbonView, loads resources, builds the view and view model through
        /// initializeElementManager and then disposes the view model. While this runs, the
        /// INFKT_INITIALIZEELEMENTMANAGEREX flag is true. Errors are logged and not reported to the
        /// caller.
        /// </summary>
        public void InitializeElementManagerEx(Guid id)
        {
            // Order matters. The flag is set after PushServices, so the write targets settings in
            // the new scope when one resolves. The leave lambda clears it before PopServices, so
            // the reset reaches that scope's settings before they are discarded.
            Func<bool> enter = () =>
            {
                bool pushed = PushServices();
                InFkt_InitializeElementManagerEx = true;
                return pushed;
            };
            Action<bool> leave = (hadServices) =>
            {
                InFkt_InitializeElementManagerEx = false;
                PopServices(hadServices);
            };

            // The wrapper passes PushServices' result through inFkt.Object, exactly as in
            // ShowElementManagerEx, and calls leave with it on dispose.
            using (dorrono.Base.InFktWithObject<bool> inFkt = new dorrono.Base.InFktWithObject<bool>(enter, leave))
            {
                bool hasServices = inFkt.Object;

                GetDorronoAPIAutoCadInterface();
                dorrono.MVVMHelper.IApplicationSettings settings = ReadApplicationSettingsFromIni();
                settings.SetSetting("ID", id);

                dorrono.Base.TimeSpanLog.ResetTimeLog();
                dorrono.Base.TimeSpanLog.TimeLog("Start InitializeElementManagerEx");

                if (hasServices)
                {
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "ServiceLocator has services -> ServiceLocator.PushServices()");
                }

                try
                {
                    dorrono.Base.TimeSpanLog.TimeLog("Start making sure, that all referenced assemblies are allready loaded.");
                    // Assembly.Load by simple name brings these assemblies into the AppDomain now.
                    // If one cannot be found, the exception lands in the catch below and the rest
                    // of the preparation is skipped.
                    Assembly.Load("Telerik.Windows.Data");
                    Assembly.Load("Telerik.Windows.Controls");
                    Assembly.Load("Telerik.Windows.Controls.Data");
                    Assembly.Load("Telerik.Windows.Controls.Input");
                    Assembly.Load("Telerik.Windows.Controls.Navigation");
                    Assembly.Load("Telerik.Windows.Controls.GridView");
                    Assembly.Load("Telerik.Windows.Controls.RibbonView");
                    Assembly.Load("Telerik.Windows.Controls.Docking");
                    Assembly.Load("System.Windows.Interactivity");
                    Assembly.Load("WPFFrameworkStyle");
                    Assembly.Load("WPFFrameworkPictures");
                    // The ribbon instance is discarded; only the side effect of constructing one
                    // Telerik ribbon control is wanted here.
                    new Telerik.Windows.Controls.RadRibbonView();
                    loadResources();
                    dorrono.Base.TimeSpanLog.TimeLog("End making sure, that all referenced assemblies are allready loaded.");

                    ElementManagerWindowViewModel viewModel;
                    // supressUebernahme is false for this build. The view model is disposed right
                    // away because no dialog follows.
                    initializeElementManager(settings, hasServices, out viewModel, false);
                    if (viewModel != null)
                    {
                        viewModel.Dispose();
                    }
                }
                catch (Exception exc)
                {
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Critical, string.Format("Element Manager WPF (Guid={0}) ERROR:", id.ToString("N")));
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
                }
                finally
                {
                    dorrono.Base.TimeSpanLog.TimeLog("Ended InitializeElementManagerEx");
                }
            }
        }

        /// <summary>
        /// Shared builder for the element manager. It makes sure the message broker and the data,
        /// localization, environment, settings, web-view and profile services exist, adding each
        /// only when absent so existing registrations are kept. It then loads persisted control and
        /// splitter state, wires the window, view model and close handlers, and sends exactly one
        /// selection message chosen from the stored selection record.
        /// </summary>
        private void initializeElementManager(dorrono.MVVMHelper.IApplicationSettings settings, bool hasServices, out ElementManagerWindowViewModel viewModel, bool supressUebernahme = false)
        {
            dorrono.Base.TimeSpanLog.TimeLog("Start initializeElementManager");

            dorrono.MVVMHelper.IMessageBroker messageBroker = null;
            // The broker is created here when needed, because the source-initialized receiver must
            // be attached before the window is created and raises its message.
            if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
            {
                messageBroker = new dorrono.MVVMHelper.MessageBroker();
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.MVVMHelper.IMessageBroker>(messageBroker);
            }

            // Each Has/Add pair keeps an instance that is already registered in the current scope;
            // new instances live until the scope is popped.
            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Data.Model.SQLFieldInfoService>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.Model.SQLFieldInfoService>(new dorrono.Data.Model.SQLFieldInfoService());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorronoLibrary.dorrono.Translation.Constraints.IEnumLocalizer>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorronoLibrary.dorrono.Translation.Constraints.IEnumLocalizer>(new ElementManagerControl.Services.EnumLocalizer());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Data.Services.Data.Mem.Constraints.IArticleXmlAttrNamesDataMem>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.Services.Data.Mem.Constraints.IArticleXmlAttrNamesDataMem>(new dorrono.Data.Services.Data.Mem.ArticleXmlAttrNamesDataMem());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrNameDataMem>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrNameDataMem>(new dorrono.Data.Services.Data.Mem.ConditionsAttrNameDataMem());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrValueTransDataMem>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrValueTransDataMem>(new dorrono.Data.Services.Data.Mem.ConditionsAttrValueTransDataMem());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrVisibilityDataMem>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrVisibilityDataMem>(new dorrono.Data.Services.Data.Mem.ConditionsAttrVisibilityDataMem());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<WPFFramework.Services.IEnvironmentService>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.Services.IEnvironmentService>(new WPFFramework.Services.EnvironmentService());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Base.ISettingsService>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Base.ISettingsService>(new WPFFramework.Services.SettingsService());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<WPFFramework.CefControls.Services.ICefViewFactory>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.CefControls.Services.ICefViewFactory>(new WPFFramework.CefControls.Services.CefViewFactory());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<WPFFramework.Services.DesignManager.IGlobalSettingsProfileService>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.Services.DesignManager.IGlobalSettingsProfileService>(new WPFFramework.Services.DesignManager.GlobalSettingsProfileService());
            }

            // Both helpers get the stored XML strings and the settings object.
            // ShowElementManagerEx saves their ToXmlString results back after the dialog.
            _controlSettings = new ElementManagerControl.HelperClassen.ControlSettingsHelper(Properties.Settings.Default.ElementManagerControlSettings, settings);
            _splitterValuesDict = new ElementManagerControl.HelperClassen.SplitterValuesDictionary(Properties.Settings.Default.ElementManagerSplitterValues, settings);

            if (settings != null)
            {
                // Seeds IS_IMAGE_GRID_VISIBLE from user settings. ShowElementManagerEx reads it
                // back after the dialog, so a change made in the window is persisted.
                settings.SetSetting("IS_IMAGE_GRID_VISIBLE", Properties.Settings.Default.IsImageGridVisible);
            }

            if (messageBroker != null)
            {
                // The window sends this message once its handle exists, which lets the stored
                // placement be applied. _view_Closing removes the receiver again.
                messageBroker.AddReceiver<ElementManagerControl.Services.Message.IElementManagerWindowSourceInitializedMessage>(ElementManagerWindowSourceInitialized);
            }

            dorrono.Base.TimeSpanLog.TimeLog("Creating ElementManagerWindowView");
            _view = new ElementManagerWindowView();
            // With a host window handle, WindowInteropHelper makes it the owner of this WPF
            // window. An invalid handle only logs an error, and the window opens without an owner.
            if (ParentHwnd.HasValue)
            {
                try
                {
                    // Owner must be set before the window is shown; this runs right after
                    // construction.
                    System.Windows.Interop.WindowInteropHelper interopHelper = new System.Windows.Interop.WindowInteropHelper(_view);
                    interopHelper.Owner = ParentHwnd.Value;
                }
                catch (Exception exc)
                {
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Error, exc, "initializeElementManager(IApplicationSettings, bool, out ElementManagerWindowViewModel, bool=false): Can't set owner for view (ParentHwnd is not valid)");
                }
            }
            dorrono.Base.TimeSpanLog.TimeLog("Created ElementManagerWindowView");

            // The Closing handler stores the window placement and calls the view model's closing
            // logic.
            _view.Closing += _view_Closing;

            dorrono.Base.TimeSpanLog.TimeLog("Creating ElementManagerWindowViewModel");
            viewModel = new ElementManagerWindowViewModel();
            dorrono.Base.TimeSpanLog.TimeLog("Created ElementManagerWindowViewModel");

            // Both close events are handled by this instance, which sets DialogResult on _view and
            // closes it.
            viewModel.OnCloseWindowOk += viewModel_OnCloseWindowOk;
            viewModel.OnCloseWindowCancel += viewModel_OnCloseWindowCancel;

            // The view model becomes DataContext before the selection message is sent below.
            _view.DataContext = viewModel;
            // ReadApplicationSettingsFromIni sets TOPMOST to false on each call, so the window is
            // topmost only if that setting is changed afterwards.
            _view.Topmost = TopmostSetting;
            _view.ShowInTaskbar = false;

            // Selection priority: dir id with content type first; then dir id with a folder type
            // other than None; then no selection when the type is None; otherwise name and type.
            // For example, after SetItemToBeSelectedInitially("Door", t) with t not None, dir id
            // and content type are null, so the last branch sends ("Door", t). After
            // ClearItemToBeSelectedInitially, the third branch sends an empty selection.
            if (ItemDirId.HasValue && ContentType.HasValue)
            {
                dorrono.Base.TimeSpanLog.TimeLog("Start SendSelectedItemMessage(_contentType, _itemDirId)");
                viewModel.SendSelectedItemMessage(ContentType.Value, ItemDirId.Value, supressUebernahme);
                dorrono.Base.TimeSpanLog.TimeLog("End SendSelectedItemMessage(_contentType, _itemDirId)");
            }
            else if (ItemDirId.HasValue && ItemType != FolderItemType.None)
            {
                dorrono.Base.TimeSpanLog.TimeLog("Start SendSelectedItemMessage(_itemDirId, _itemType)");
                viewModel.SendSelectedItemMessage(ItemDirId.Value, ItemType, supressUebernahme);
                dorrono.Base.TimeSpanLog.TimeLog("End SendSelectedItemMessage(_itemDirId, _itemType)");
            }
            else if (ItemType == FolderItemType.None)
            {
                dorrono.Base.TimeSpanLog.TimeLog("Start SendSelectedItemMessage(NONE, Empty, NONE)");
                viewModel.SendSelectedItemMessage(SelectedObjItemType.None, string.Empty, FolderItemType.None, supressUebernahme);
                dorrono.Base.TimeSpanLog.TimeLog("End SendSelectedItemMessage(NONE, Empty, NONE)");
            }
            else
            {
                dorrono.Base.TimeSpanLog.TimeLog("Start SendSelectedItemMessage(_itemName, _itemType)");
                // ItemName is null here when only the type was set; it is sent as an empty string.
                viewModel.SendSelectedItemMessage(ItemName ?? string.Empty, ItemType, supressUebernahme);
                dorrono.Base.TimeSpanLog.TimeLog("End SendSelectedItemMessage(_itemName, _itemType)");
            }

            dorrono.Base.TimeSpanLog.TimeLog("End initializeElementManager");
        }

        /// <summary>
        /// Reads AUTO_ACTIVATE from the registered settings and returns false when settings cannot
        /// be resolved or the value is absent. The stored value must be a boxed bool for the cast
        /// to succeed.
        /// </summary>
        protected bool AutoActivateSetting
        {
            get
            {
                bool retVal = false;

                dorrono.MVVMHelper.IApplicationSettings settings = null;
                if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IApplicationSettings>(out settings))
                {
                    object settingValue = settings.GetSetting("AUTO_ACTIVATE");
                    if (settingValue != null)
                    {
                        retVal = (bool)settingValue;
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Reads TOPMOST in the same way as AutoActivateSetting. initializeElementManager uses it
        /// for the window's Topmost flag.
        /// </summary>
        protected bool TopmostSetting
        {
            get
            {
                bool retVal = false;

                dorrono.MVVMHelper.IApplicationSettings settings = null;
                if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IApplicationSettings>(out settings))
                {
                    object settingValue = settings.GetSetting("TOPMOST");
                    if (settingValue != null)
                    {
                        retVal = (bool)settingValue;
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Runs while the element manager closes. It detaches the source-initialized receiver,
        /// stores the window placement in user settings, where ShowElementManagerEx saves it later,
        /// and lets the view model run its closing logic.
        /// </summary>
        private void _view_Closing(object sender, CancelEventArgs e)
        {
            dorrono.MVVMHelper.IMessageBroker messageBroker = null;
            if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
            {
                messageBroker.RemoveReceiver<ElementManagerControl.Services.Message.IElementManagerWindowSourceInitializedMessage>(ElementManagerWindowSourceInitialized);
            }

            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Setting property \"ElementManagerWindowPlacement\"...");
            // The placement string read here is what ElementManagerWindowSourceInitialized
            // restores on the next run.
            Properties.Settings.Default.ElementManagerWindowPlacement = dorrono.Base.WindowPlacement.GetPlacement(_view);

            ElementManagerWindowViewModel viewModel = _view.DataContext as ElementManagerWindowViewModel;
            if (viewModel != null)
            {
                viewModel.ElementMangerClosing();
            }
        }

        /// <summary>
        /// Applies the stored placement once the window handle exists.
        /// </summary>
        private void ElementManagerWindowSourceInitialized(ElementManagerControl.Services.Message.IElementManagerWindowSourceInitializedMessage message)
        {
            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Commands: ElementManagerWindowSourceInitialized(IElementManagerWindowSourceInitializedMessage)");

            // Skipped when nothing has been stored yet, for example on the very first run, or when
            // the window has already been released.
            if ((_view != null) && !string.IsNullOrEmpty(Properties.Settings.Default.ElementManagerWindowPlacement))
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Getting property \"ElementManagerWindowPlacement\"...");
                dorrono.Base.WindowPlacement.SetPlacement(_view, Properties.Settings.Default.ElementManagerWindowPlacement);
            }
        }

        /// <summary>
        /// Standalone initialization from ini files instead of from the host. It reads database
        /// settings, clears the ServiceLocator, loads the generator DLL next to this assembly and
        /// registers it as the global host interface when its core initializes. It then registers
        /// the message file, dev and GUI level, GUI style, settings, a database connection and
        /// error handling, and loads resources. Returns 1 on success. Any exception is logged and
        /// rethrown, so the -1 initializer is never returned.
        /// </summary>
        public int LoadDorrono(string iniFileName)
        {
            int retVal = -1;
            string secondIniFileName = null;
            WPFFramework.Services.Unit unit = default(WPFFramework.Services.Unit);

            try
            {
                WPFFramework.Services.dorronoCfgInterface cfgInterface = new WPFFramework.Services.dorronoCfgInterface();
                // Both names are passed by ref, so this call may resolve or replace iniFileName
                // and supply a second file. The resolved name is stored later under IMOSINIT.
                cfgInterface.GetDorronoIniFiles(ref iniFileName, ref secondIniFileName);

                string dbServer = cfgInterface.IniReadValue("DATA", "SQL_SERVER");
                string dbDatabase = cfgInterface.IniReadValue("DATA", "SQL_DATABASE");
                string dbUser = cfgInterface.IniReadValue("DATA", "SQL_USER");
                string dbPassword = cfgInterface.IniReadValue("DATA", "SQL_PASSWORD");
                string dbLoginMode = cfgInterface.IniReadValue("DATA", "SQL_LOGINMODE");

                // RemoveAll runs before anything is registered, so services from earlier calls are
                // discarded and rebuilt below.
                dorrono.MVVMHelper.ServiceLocator.RemoveAll();

                string assemblyLocation = Assembly.GetExecutingAssembly().Location;
                // The DLL path is this assembly's directory joined with the fixed file name.
                WPFFramework.Services.dorronoGenAPIInterface genInterface = new WPFFramework.Services.dorronoGenAPIInterface(System.IO.Path.GetDirectoryName(assemblyLocation) + "\\DorronoGen23.dll");
                genInterface.InitCore(assemblyLocation, dbUser, dbServer, dbDatabase, dbPassword);

                // Fallback locale for when the core does not initialize. GetLocaleSettings
                // overwrites these through ref otherwise.
                string language = "GER";
                string language2 = "GER";
                bool showMsgNumbers = false;

                // Only an initialized core becomes the global host interface and supplies the
                // locale.
                if (genInterface.IsInitCore)
                {
                    // Remove then add, so a global host interface registered earlier, such as an
                    // AutoCAD-backed one, is replaced by the generator.
                    dorrono.MVVMHelper.ServiceLocator.RemoveGlobal<WPFFramework.Services.IimosAPIInterface>();
                    dorrono.MVVMHelper.ServiceLocator.AddGlobal<WPFFramework.Services.IimosAPIInterface>(genInterface);
                    genInterface.GetLocaleSettings(ref language, ref language2, ref unit, ref showMsgNumbers);
                }

                string msgFileName = cfgInterface.IniReadValue("DATA", "MSG_FILE");
                // A null or empty second language selects the single-language MSGFile constructor.
                dorrono.Translation.MSGFile msgFile = string.IsNullOrEmpty(language2) ? new dorrono.Translation.MSGFile(msgFileName, language) : new dorrono.Translation.MSGFile(msgFileName, language, language2);
                msgFile.ShowMSGNumber = showMsgNumbers;

                WPFFramework.HelperClassen.IDevLevel devLevel;
                float fltValue;
                // A dev level is registered only when none exists and the ini text parses as an
                // invariant-culture float. For example, "1.5" gives 1.5, while "1,5" fails because
                // NumberStyles.Float allows no thousands separator, and no level is added.
                if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.HelperClassen.IDevLevel>(out devLevel) &&
                    float.TryParse(cfgInterface.IniReadValue("DATA", "DEV_LEVEL"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out fltValue))
                {
                    devLevel = new WPFFramework.HelperClassen.DevLevel(fltValue);
                    dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.HelperClassen.IDevLevel>(devLevel);
                }

                WPFFramework.HelperClassen.IGuiLevel guiLevel;
                int numValue;
                // GUI_LEVEL follows the same rule with an integer parse; for example "2" is
                // accepted and "2.0" leaves no level registered.
                if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.HelperClassen.IGuiLevel>(out guiLevel) &&
                    int.TryParse(cfgInterface.IniReadValue("DATA", "GUI_LEVEL"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out numValue))
                {
                    guiLevel = new WPFFramework.HelperClassen.GuiLevel(numValue);
                    dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.HelperClassen.IGuiLevel>(guiLevel);
                }

                WPFFramework.HelperClassen.IGuiStyle guiStyle;
                if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.HelperClassen.IGuiStyle>(out guiStyle))
                {
                    // Unlike the levels, a GUI style is always registered when absent, even from
                    // an empty ini value.
                    guiStyle = new WPFFramework.HelperClassen.GuiStyle(cfgInterface.IniReadValue("DATA", "GUI_STYLE"));
                    dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.HelperClassen.IGuiStyle>(guiStyle);
                }

                // The style type picks the replacement texts for the placeholders in message
                // texts. Style types without a case get no replacements, so their placeholders
                // stay as they are.
                WPFFrameworkStyle.Services.GuiStyleType guiStyleType = (guiStyle != null) ? guiStyle.GetGuiStyleType() : default(WPFFrameworkStyle.Services.GuiStyleType);
                switch (guiStyleType)
                {
                    case WPFFrameworkStyle.Services.GuiStyleType.ixStandard:
                        msgFile.AddReplacement("<PRODUCTNAME>", "iX");
                        msgFile.AddReplacement("<PRODUCTNAME_2>", "iX");
                        msgFile.AddReplacement("<COMPANY>", "dorrono AG");
                        msgFile.AddReplacement("<ORGANIZER>", "iX Organizer");
                        break;
                    case WPFFrameworkStyle.Services.GuiStyleType.ixArch:
                        msgFile.AddReplacement("<PRODUCTNAME>", "iX");
                        msgFile.AddReplacement("<PRODUCTNAME_2>", "iX");
                        msgFile.AddReplacement("<COMPANY>", "dorrono AG");
                        msgFile.AddReplacement("<ORGANIZER>", "iX Organizer");
                        break;
                    case WPFFrameworkStyle.Services.GuiStyleType.c2020:
                        msgFile.AddReplacement("<PRODUCTNAME>", "2020 Construct");
                        msgFile.AddReplacement("<PRODUCTNAME_2>", "Construct");
                        msgFile.AddReplacement("<COMPANY>", "2020");
                        msgFile.AddReplacement("<ORGANIZER>", "Admin");
                        break;
                }

                // Replaces any globally registered message file with the one built here.
                dorrono.MVVMHelper.ServiceLocator.RemoveGlobal<dorrono.Translation.IMSGFile>();
                dorrono.MVVMHelper.ServiceLocator.AddGlobal<dorrono.Translation.IMSGFile>(msgFile);

                dorrono.MVVMHelper.IApplicationSettings settings = null;
                if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IApplicationSettings>(out settings))
                {
                    settings = new WPFFramework.HelperClassen.dorronoApplicationSettings();
                    dorrono.MVVMHelper.ServiceLocator.Add<dorrono.MVVMHelper.IApplicationSettings>(settings);
                }

                string enableFavorites;
                // ENABLE_FAVORITES: a number above zero enables and zero or below disables, while
                // a missing or non-numeric value enables. For example, "0" gives false and "abc"
                // gives true.
                genInterface.GetDorronoEnvSetting("ENABLE_FAVORITES", out enableFavorites);
                int favoritesValue;
                if (int.TryParse(enableFavorites, out favoritesValue))
                {
                    settings.SetSetting("ENABLE_FAVORITES", favoritesValue > 0);
                }
                else
                {
                    settings.SetSetting("ENABLE_FAVORITES", true);
                }

                // These values come straight from the ini and the locale. The connection block
                // below reads the database values back from this settings object.
                settings.SetSetting("IMOSINIT", iniFileName);
                settings.SetSetting("ID", Guid.Empty);
                settings.SetSetting("LANGUAGE", language);
                settings.SetSetting("DB_SERVER", dbServer);
                settings.SetSetting("DB_DATABASE", dbDatabase);
                settings.SetSetting("DB_USER", dbUser);
                settings.SetSetting("DB_PASSWD", dbPassword);
                settings.SetSetting("DB_LOGINMODE", dbLoginMode);

                dorrono.Data.ISQLConnect sqlConnect;
                // Connects only when no connection is registered. DB_LOGINMODE is parsed as int:
                // any value above zero gives true, while zero, negatives and non-numbers give
                // false. For example, "1" gives true and "" gives false. The same rule is repeated
                // in StartIfurn, CalculateOrder, SaveCmsIncident, DeleteCmsIncident and
                // GetNextOrderIdFromRange.
                if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.Data.ISQLConnect>(out sqlConnect))
                {
                    string server = (string)settings.GetSetting("DB_SERVER");
                    string database = (string)settings.GetSetting("DB_DATABASE");
                    string user = (string)settings.GetSetting("DB_USER");
                    string password = (string)settings.GetSetting("DB_PASSWD");
                    bool loginMode;
                    int loginModeValue;
                    // The casts assume string values, which the SetSetting calls above store.
                    if (int.TryParse((string)settings.GetSetting("DB_LOGINMODE"), out loginModeValue))
                    {
                        loginMode = loginModeValue > 0;
                    }
                    else
                    {
                        loginMode = false;
                    }

                    dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "CalculateOrder->Connect database");
                    sqlConnect = new dorrono.Data.SQLConnect();
                    sqlConnect.Connect(server, database, user, password, loginMode);
                    dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.ISQLConnect>(sqlConnect);
                }

                // Added without a Has check. It relies on RemoveAll above having cleared any
                // earlier IErrorHandling registration.
                dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.HelperClassen.IErrorHandling>(new WPFFramework.HelperClassen.ErrorHandling());

                // Resources are loaded last, after the GUI style they read has been registered.
                loadResources();
                retVal = 1;
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)11, exc);
                // Rethrowing keeps the original stack. A COM caller receives the failure as an
                // error result rather than as a return value.
                throw;
            }

            return retVal;
        }

        /// <summary>
        /// Standalone variant. It initializes through LoadDorrono, then shows a bare element
        /// manager window without a service scope, parent owner, topmost setting or persisted
        /// control state. It preselects only when both a name and a non-None type are stored.
        /// Returns 1 or 0 from the dialog. If LoadDorrono throws, this catch logs the exception and
        /// -1 is returned.
        /// </summary>
        public int ShowElementManagerDialog(string iniFileName)
        {
            int retVal = -1;

            try
            {
                // The value from LoadDorrono is replaced by the dialog result when ShowDialog
                // returns one.
                retVal = LoadDorrono(iniFileName);

                _view = new ElementManagerWindowView();
                ElementManagerWindowViewModel viewModel = new ElementManagerWindowViewModel();
                viewModel.OnCloseWindowOk += viewModel_OnCloseWindowOk;
                viewModel.OnCloseWindowCancel += viewModel_OnCloseWindowCancel;

                // Dir-id based selections are not used on this path; only name and type are
                // considered.
                if (!string.IsNullOrEmpty(ItemName) && ItemType != FolderItemType.None)
                {
                    viewModel.SendSelectedItemMessage(ItemName, ItemType, false);
                }

                _view.DataContext = viewModel;
                _view.ShowInTaskbar = false;

                bool? dialogResult = _view.ShowDialog();
                if (dialogResult.HasValue)
                {
                    retVal = dialogResult.Value ? 1 : 0;
                }

                viewModel.Dispose();
                _view = null;
                viewModel = null;
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }

            return retVal;
        }

        /// <summary>
        /// Upper-cases the whole path first, so placeholders match only in upper case, and the
        /// caller's part of the result is upper case. With bFormatDir, a trailing backslash is
        /// added before substitution. Substituted values are inserted as they are. For example,
        /// "&lt;temp&gt;\out" with tempPath "C:\Tmp" and bFormatDir gives "C:\Tmp\OUT\".
        /// </summary>
        private string FormatPath(object path, bool bFormatDir)
        {
            // path must be a string; a null value throws at ToUpperInvariant and a non-string
            // throws at the cast.
            string retVal = ((string)path).ToUpperInvariant();

            // The backslash check runs before substitution, so it looks at the placeholder text,
            // not at the inserted directory.
            if (bFormatDir && !retVal.EndsWith("\\"))
            {
                retVal += "\\";
            }

            // Replacement order only matters if one inserted value contains another placeholder,
            // in which case later placeholders are replaced inside it too.
            retVal = retVal.Replace("<SYS>", sysPath);
            retVal = retVal.Replace("<TEMP>", tempPath);
            retVal = retVal.Replace("<DORRONO>", dorronoPath);
            retVal = retVal.Replace("<CONFIG>", cfgPath);

            return retVal;
        }

        /// <summary>
        /// Prepares settings for the report and order dialogs. It resolves the host interface and
        /// base settings, then copies host directories (also into the FormatPath fields), report
        /// output folders, the dimension file, project path, unit, ini file name, a dongle-derived
        /// flag, logging options and report names into the settings. With no host interface, only
        /// the base settings come back.
        /// </summary>
        private dorrono.MVVMHelper.IApplicationSettings InitForReport()
        {
            WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
            dorrono.MVVMHelper.IApplicationSettings settings = ReadApplicationSettingsFromIni();

            if (dorronoInterface != null)
            {
                // Order matters: DORRONO, CONFIG and SYS are read into their fields before any
                // FormatPath call below, so their placeholders resolve. When DAT is formatted,
                // tempPath still holds the previous value, because TEMP is read after it.
                if (dorronoInterface.GetDorronoEnvSetting("DORRONO", out dorronoPath) > 0)
                {
                    settings.SetSetting("IMOSPATH_DORRONO", dorronoPath, isSaved: false);
                }
                if (dorronoInterface.GetDorronoEnvSetting("CONFIG", out cfgPath) > 0)
                {
                    settings.SetSetting("CONFIGPATH", cfgPath);
                }
                if (dorronoInterface.GetDorronoEnvSetting("SYS", out sysPath) > 0)
                {
                    settings.SetSetting("IMOSPATH_SYS", sysPath, isSaved: false);
                    // ICT_SAVEPATH is the raw SYS directory plus an ICT subfolder; for example
                    // C:\Sys gives C:\Sys\ICT.
                    string ictPath = System.IO.Path.Combine(sysPath, "ICT");
                    settings.SetSetting("ICT_SAVEPATH", ictPath);
                }

                // Each value below is stored only when the host call returns a positive count;
                // otherwise the earlier setting stays.
                string datPath = string.Empty;
                if (dorronoInterface.GetDorronoEnvSetting("DAT", out datPath) > 0)
                {
                    datPath = FormatPath(datPath, true);
                    settings.SetSetting("IMOSPATH_DAT", datPath);
                }

                // The formatted temp folder always ends in a backslash and serves as report
                // output, RDL path, RDL save path and the temp path.
                if (dorronoInterface.GetDorronoEnvSetting("TEMP", out tempPath) > 0)
                {
                    tempPath = FormatPath(tempPath, true);
                    settings.SetSetting("PATH_REPORTOUTPUT", tempPath);
                    settings.SetSetting("RDL_PATH", tempPath);
                    settings.SetSetting("IMOSPATH_TEMP", tempPath, isSaved: false);
                    settings.SetSetting("RDL_SAVEPATH", tempPath);
                }

                string dimFile = string.Empty;
                // The dimension file is formatted without a trailing backslash because it names a
                // file, not a folder.
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "DIM_DATEI", "", out dimFile) > 0)
                {
                    dimFile = FormatPath(dimFile, false);
                    settings.SetSetting("IMOSPATH_DIM_DATEI", dimFile);
                }

                string projectPath = string.Empty;
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "PROJECT_PATH", "", out projectPath) > 0)
                {
                    projectPath = FormatPath(projectPath, true);
                    settings.SetSetting("PATH_IMORDER", projectPath);
                }

                string dimension = string.Empty;
                if (dorronoInterface.GetDorronoIniSetting("RTM", "DIMENSION", "", out dimension) > 0)
                {
                    // DIMENSION is upper-cased and stored as UNIT. This replaces the Unit value
                    // ReadApplicationSettingsFromIni derived from the locale with a string.
                    dimension = dimension.ToUpperInvariant();
                    settings.SetSetting("UNIT", dimension);
                }

                // The host's ini file name is stored unconditionally.
                string iniFile = dorronoInterface.GetDorronoIniFile();
                settings.SetSetting("APPLICATION_INIFILE", iniFile);

                // DONGLE_ENABLE_IMOSPLAN is "0" when the feature check returns 1 and "1" for any
                // other result, so the flag is the inverse of the check.
                string enableDorronoPlan = (dorronoInterface.HardlockCheck((WPFFramework.Services.HardlockFeatureId)46) == 1) ? "0" : "1";
                settings.SetSetting("DONGLE_ENABLE_IMOSPLAN", enableDorronoPlan);

                // The four logging options are copied only when present in the ini and are passed
                // with isSaved set to false.
                string logFromSeverity = string.Empty;
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "LOG_FROM_SEVERITY", "", out logFromSeverity) > 0)
                {
                    settings.SetSetting("LOG_FROM_SEVERITY", logFromSeverity, isSaved: false);
                }
                string startLogging = string.Empty;
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "START_LOGGING", "", out startLogging) > 0)
                {
                    settings.SetSetting("START_LOGGING", startLogging, isSaved: false);
                }
                string logError2MessageBox = string.Empty;
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "LOG_ERROR2MESSAGEBOX", "", out logError2MessageBox) > 0)
                {
                    settings.SetSetting("LOG_ERROR2MESSAGEBOX", logError2MessageBox, isSaved: false);
                }
                string logOutputDateTime = string.Empty;
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "LOG_OUTPUT_DATETIME", "", out logOutputDateTime) > 0)
                {
                    settings.SetSetting("LOG_OUTPUT_DATETIME", logOutputDateTime, isSaved: false);
                }

                string reportName = string.Empty;
                // Report names come from numbered keys, NAME_ORDERCOLOUR1 to 5 and NAME_ORDERINFO1
                // to 10. Each is stored under the same key with a REPORT_ prefix. Missing keys are
                // skipped, so an older value stays in the settings.
                for (int i = 1; i <= 5; i++)
                {
                    if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "NAME_ORDERCOLOUR" + i, "", out reportName) > 0)
                    {
                        settings.SetSetting("REPORT_NAME_ORDERCOLOUR" + i, reportName, isSaved: false);
                    }
                }
                for (int i = 1; i <= 10; i++)
                {
                    if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "NAME_ORDERINFO" + i, "", out reportName) > 0)
                    {
                        settings.SetSetting("REPORT_NAME_ORDERINFO" + i, reportName, isSaved: false);
                    }
                }
            }

            return settings;
        }

        /// <summary>
        /// Opens the BOM report for an order name. CURRENT_ORDERID is deleted first, so only
        /// CURRENT_ORDER identifies the order; ShowBomReportForOrderWithId does the reverse.
        /// Exceptions are logged and give -1, and the finally block logs the final return value.
        /// </summary>
        public int ShowBomReport(string currentOrder)
        {
            int retVal = -1;

            try
            {
                dorrono.Base.dorronoLogging.LogFmt(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "BEGIN >> Commands.ShowBomReport(string) - Parameter: currentOrder={0}", currentOrder.ToStringWithQuotationMarks());

                dorrono.MVVMHelper.IApplicationSettings settings = InitForReport();
                if (settings != null)
                {
                    // The delete matters because the settings object is shared and may still hold
                    // the other key from an earlier call.
                    settings.DeleteSetting("CURRENT_ORDERID");
                    settings.SetSetting("CURRENT_ORDER", currentOrder);
                }

                retVal = _showBomReport();
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }
            finally
            {
                dorrono.Base.dorronoLogging.LogFmt(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "END << Commands.ShowBomReport(string) - Return: {0}", retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Opens the BOM report for an order id. CURRENT_ORDER is deleted so that only
        /// CURRENT_ORDERID is present, then the same report dialog runs.
        /// </summary>
        public int ShowBomReportForOrderWithId(string id)
        {
            int retVal = -1;

            try
            {
                dorrono.Base.dorronoLogging.LogFmt(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "BEGIN >> Commands.ShowBomReportForOrderWithId(string) - Parameter: id={0}", id.ToStringWithQuotationMarks());

                dorrono.MVVMHelper.IApplicationSettings settings = InitForReport();
                if (settings != null)
                {
                    settings.DeleteSetting("CURRENT_ORDER");
                    settings.SetSetting("CURRENT_ORDERID", id);
                }

                retVal = _showBomReport();
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }
            finally
            {
                dorrono.Base.dorronoLogging.LogFmt(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "END << Commands.ShowBomReportForOrderWithId(string) - Return: {0}", retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Shows the BOM report modally after making sure a message broker exists and the placement
        /// receiver is attached. _reportView_Closing detaches it and stores the placement, which
        /// the Save at the end persists. Returns 1 or 0 from the dialog, or -1 for a null result.
        /// Exceptions propagate to the public caller, which logs them.
        /// </summary>
        internal int _showBomReport()
        {
            int retVal = -1;

            dorrono.MVVMHelper.IMessageBroker messageBroker = null;
            // The broker is created on demand because the receiver must be in place before the
            // window raises its source-initialized message.
            if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
            {
                messageBroker = new dorrono.MVVMHelper.MessageBroker();
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.MVVMHelper.IMessageBroker>(messageBroker);
            }
            if (messageBroker != null)
            {
                messageBroker.AddReceiver<AutoCADInterface.Services.Message.IBomReportWindowSourceInitializedMessage>(BomReportWindowSourceInitialized);
            }

            loadResources();

            _reportView = new BomReportWindowView();
            BomReportWindowViewModel viewModel = new BomReportWindowViewModel();
            _reportView.DataContext = viewModel;
            _reportView.Closing += _reportView_Closing;

            // The window must be assigned to _reportView before ShowDialog, since the
            // source-initialized handler reads that field.
            bool? dialogResult = _reportView.ShowDialog();
            if (dialogResult.HasValue)
            {
                retVal = dialogResult.Value ? 1 : 0;
            }

            viewModel.Dispose();
            _reportView = null;
            viewModel = null;

            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Saving property settings...");
            // Saves the BOM placement set during Closing.
            Properties.Settings.Default.Save();

            return retVal;
        }

        /// <summary>
        /// Handles only the report name PXMOrderLog; for any other name nothing is shown and -1 is
        /// returned. That path shows the CAM report window with the order and the formatted project
        /// path, and returns 1 once the dialog closes, whatever its result.
        /// </summary>
        public int ShowBomReportEx(string currentOrder, string reportName)
        {
            int retVal = -1;

            try
            {
                dorrono.Base.dorronoLogging.LogFmt(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "BEGIN >> Commands.ShowBomReportEx(string,string) - Parameter: currentOrder={0}, reportName={1}", currentOrder.ToStringWithQuotationMarks(), reportName.ToStringWithQuotationMarks());

                // The comparison is exact and case-sensitive.
                if (reportName == "PXMOrderLog")
                {
                    dorrono.MVVMHelper.IMessageBroker messageBroker = null;
                    if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
                    {
                        messageBroker = new dorrono.MVVMHelper.MessageBroker();
                        dorrono.MVVMHelper.ServiceLocator.Add<dorrono.MVVMHelper.IMessageBroker>(messageBroker);
                    }
                    if (messageBroker != null)
                    {
                        messageBroker.AddReceiver<WpfFramework.Services.Message.ICamReportWindowSourceInitializedMessage>(CamReportWindowSourceInitialized);
                    }

                    // The settings returned here are not kept. The call fills the shared settings
                    // and the path fields that FormatPath uses a few lines below.
                    InitForReport();

                    WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
                    string projectPath = string.Empty;
                    if ((dorronoInterface != null) && (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "PROJECT_PATH", "", out projectPath) > 0))
                    {
                        projectPath = FormatPath(projectPath, true);
                    }

                    // Resources are loaded before the CAM window is constructed.
                    loadResources();

                    _camReportView = new WPFFramework.View.Report.CamReportWindowView();
                    WPFFramework.ViewModel.Report.CamReportWindowViewModel viewModel = new WPFFramework.ViewModel.Report.CamReportWindowViewModel(currentOrder, projectPath);
                    _camReportView.DataContext = viewModel;
                    _camReportView.Closing += CamReportView_Closing;
                    // The dialog result is not used; CamReportView_Closing stores the placement
                    // that the next Save persists.
                    _camReportView.ShowDialog();
                    _camReportView = null;

                    Properties.Settings.Default.Save();
                    retVal = 1;
                }
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)8, exc);
            }
            finally
            {
                dorrono.Base.dorronoLogging.LogFmt(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "END << Commands.ShowBomReportEx(string,string) - Return: {0}", retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the string produced by the configuration dialog when it is confirmed, otherwise
        /// an empty string. Exceptions are logged and also give an empty string.
        /// </summary>
        public string ShowPDTLinkPrincipleDlg()
        {
            string retVal = string.Empty;

            try
            {
                retVal = showcfgDlg();
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }

            return retVal;
        }

        /// <summary>
        /// The parent handle is not passed on. Mode 0 differs from mode 1 only in what
        /// showOrderDataDlg writes back after an OK close.
        /// </summary>
        public int ShowOrderDlg(IntPtr handleParent)
        {
            return showOrderDataDlg(0);
        }

        /// <summary>
        /// Mode 1 additionally writes document manager, barcode, save flags and diff type back into
        /// the parameter dictionary.
        /// </summary>
        public int ShowSaveOrderDlg(IntPtr handleParent)
        {
            return showOrderDataDlg(1);
        }

        /// <summary>
        /// The parent handle is not used; the about dialog opens without an owner set here.
        /// </summary>
        public int ShowAboutDlg(IntPtr handleParent)
        {
            return showAboutDialog();
        }

        /// <summary>
        /// The parent handle is not used. The chosen principle comes back through the
        /// FavoritePrinciple parameter.
        /// </summary>
        public int ShowFavoritePrincipleDlg(IntPtr handleParent)
        {
            return showSelectFavoritePrincipleDlg();
        }

        /// <summary>
        /// Shows the configuration window with the tree selection stored by the last confirmed run.
        /// On OK, the view model's return string is returned and stored as the new selection. On
        /// cancel, an empty string is returned and the stored selection stays. Settings are saved
        /// in both cases, which also persists the placement set in _cfgView_Closing.
        /// </summary>
        internal string showcfgDlg()
        {
            string retVal = string.Empty;
            string treeSelection = string.Empty;

            dorrono.MVVMHelper.IMessageBroker messageBroker = null;
            if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
            {
                messageBroker = new dorrono.MVVMHelper.MessageBroker();
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.MVVMHelper.IMessageBroker>(messageBroker);
            }
            if (messageBroker != null)
            {
                messageBroker.AddReceiver<AutoCADInterface.Services.Message.ICutlistWindowSourceInitializedMessage>(CutlisttoolWindowSourceInitialized);
            }

            loadResources();

            // An empty stored selection is passed as an empty string.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.CutlistTreeSelectionElements))
            {
                treeSelection = Properties.Settings.Default.CutlistTreeSelectionElements;
            }

            _cfgView = new PDTLinkWindowView();
            // The view model receives the view itself along with the previous selection.
            PDTLinkWindowViewModel viewModel = new PDTLinkWindowViewModel(_cfgView, treeSelection);
            _cfgView.DataContext = viewModel;
            _cfgView.Closing += _cfgView_Closing;

            bool? dialogResult = _cfgView.ShowDialog();
            // Only an explicit true result counts; false and null both leave retVal empty.
            if (dialogResult == true)
            {
                retVal = viewModel.strReturnValue;
                Properties.Settings.Default.CutlistTreeSelectionElements = retVal;
            }

            viewModel.Dispose();
            _cfgView = null;
            viewModel = null;

            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Saving property settings...");
            Properties.Settings.Default.Save();

            return retVal;
        }

        /// <summary>
        /// Parses the format written by showOrderDataDlg: entries separated by '|', each in the
        /// form 'key;value' with a bool text as value. For example, "Name;True|Street;False|" gives
        /// {Name: true, Street: false}; the trailing empty entry is skipped. Convert.ToBoolean
        /// throws on text other than true or false (case-insensitive), and Add throws on a
        /// duplicate key; neither is caught here.
        /// </summary>
        private Dictionary<string, bool> GetDictFromValue(string input)
        {
            Dictionary<string, bool> retVal = new Dictionary<string, bool>();

            if (input != null)
            {
                string[] separator = new string[] { ";" };
                foreach (string entry in input.Split('|'))
                {
                    string[] parts = entry.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    // Entries that do not have exactly two non-empty parts, such as "Name" or
                    // "a;b;c", are ignored.
                    if (parts.Length == 2 && !string.IsNullOrEmpty(parts[0]) && !string.IsNullOrEmpty(parts[1]))
                    {
                        string key = parts[0];
                        bool value = Convert.ToBoolean(parts[1]);
                        retVal.Add(key, value);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Always returns 0. It attaches the order-data placement receiver while the about dialog
        /// is open and detaches it afterwards, refreshes settings and resources, and shows the
        /// dialog modally. _orderDataView is null here, so that receiver applies no placement
        /// during this dialog.
        /// </summary>
        internal int showAboutDialog()
        {
            int retVal = 0;

            dorrono.MVVMHelper.IMessageBroker messageBroker = null;
            if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
            {
                messageBroker = new dorrono.MVVMHelper.MessageBroker();
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.MVVMHelper.IMessageBroker>(messageBroker);
            }
            if (messageBroker != null)
            {
                // Receiver and removal bracket the dialog, so the broker holds no reference to
                // this handler afterwards.
                messageBroker.AddReceiver<AutoCADInterface.Services.Message.IOrderDataWndSourceInitializedMessage>(OrderDataWindowSourceInitialized);
            }

            ReadApplicationSettingsFromIni();
            loadResources();

            WPFFramework.View.dorronoGlobalAboutDialog aboutDialog = new WPFFramework.View.dorronoGlobalAboutDialog();
            WPFFramework.ViewModel.dorronoGlobalAboutDialogViewModel viewModel = new WPFFramework.ViewModel.dorronoGlobalAboutDialogViewModel(aboutDialog);
            aboutDialog.DataContext = viewModel;
            aboutDialog.ShowDialog();
            if (messageBroker != null)
            {
                messageBroker.RemoveReceiver<AutoCADInterface.Services.Message.IOrderDataWndSourceInitializedMessage>(OrderDataWindowSourceInitialized);
            }

            return retVal;
        }

        /// <summary>
        /// Shows the order data window in mode 0 or 1. Inputs come from user settings (GUI, address
        /// and width strings) and the parameter dictionary (OrderKey, OrderSaveFlags,
        /// OrderDiffType, OrderDocManager, OrderBarcode). After any dialog result, GUI and
        /// image-grid state are stored. On OK, the chosen order is written back into the parameter
        /// dictionary for the host to read with GetParameter*. Returns 1 for OK, otherwise 0.
        /// </summary>
        internal int showOrderDataDlg(int iMode)
        {
            Dictionary<string, bool> controlSettings = null;
            string orderKey = string.Empty;
            string orderName = string.Empty;
            string orderType = string.Empty;
            string emptyParameter = string.Empty;
            string guiSettings = string.Empty;
            string adressSettings = string.Empty;
            string widthSettings = string.Empty;

            // InitForReport registers the settings and fills the FormatPath fields. The local
            // settings reference carries IS_IMAGE_GRID_VISIBLE into and out of the dialog.
            dorrono.MVVMHelper.IApplicationSettings settings = InitForReport();
            if (settings != null)
            {
                settings.SetSetting("IS_IMAGE_GRID_VISIBLE", Properties.Settings.Default.IsOrderDataImageGridVisible);
            }

            // Empty stored strings leave the corresponding locals empty, and an empty GUI string
            // leaves controlSettings null.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.OrderDataGUISettings))
            {
                guiSettings = Properties.Settings.Default.OrderDataGUISettings;
                controlSettings = GetDictFromValue(guiSettings);
            }
            if (!string.IsNullOrEmpty(Properties.Settings.Default.OrderDataAdressGUISettings))
            {
                adressSettings = Properties.Settings.Default.OrderDataAdressGUISettings;
            }
            if (!string.IsNullOrEmpty(Properties.Settings.Default.OrderDataWidthSettings))
            {
                widthSettings = Properties.Settings.Default.OrderDataWidthSettings;
            }
            // An empty dictionary replaces null, so SetControlSettings always receives an object.
            if (controlSettings == null)
            {
                controlSettings = new Dictionary<string, bool>();
            }

            // A missing or non-string OrderKey becomes empty, which skips the parse below.
            if (!GetParameterString("OrderKey", out orderKey) || orderKey == null)
            {
                orderKey = string.Empty;
            }

            // OrderKey has the form NAME:=x|TYPE:=y|PRODUCTIONID:=z|. Each part that contains a
            // marker has the marker removed. For example, "NAME:=A1|TYPE:=2|" gives orderName "A1"
            // and orderType "2". The PRODUCTIONID part is not read on input.
            if (!string.IsNullOrEmpty(orderKey))
            {
                foreach (string part in orderKey.Split('|'))
                {
                    if (part.Contains("NAME:="))
                    {
                        orderName = part.Replace("NAME:=", "");
                    }
                    if (part.Contains("TYPE:="))
                    {
                        orderType = part.Replace("TYPE:=", "");
                    }
                }
            }

            // Missing parameters leave 0 or null here. For strings, TryGetParameter sets the out
            // value to null when the key is absent, replacing the empty-string initializer.
            uint saveFlags;
            GetParameterUInt("OrderSaveFlags", out saveFlags);
            int diffType;
            GetParameterInt("OrderDiffType", out diffType);
            string docManager = string.Empty;
            GetParameterString("OrderDocManager", out docManager);
            string barcode = string.Empty;
            GetParameterString("OrderBarcode", out barcode);

            string regKey = string.Empty;
            // With no host interface, regKey stays empty and is passed on as such.
            WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
            if (dorronoInterface != null)
            {
                regKey = dorronoInterface.GetStandardRegKey(default(WPFFramework.Services.GetDorronoRegKey_Flags));
            }

            int retVal = 0;
            dorrono.Data.ISQLConnect sqlConnect = null;

            // Services the order data views rely on; each is registered only when absent from the
            // current locator.
            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrNameDataMem>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrNameDataMem>(new dorrono.Data.Services.Data.Mem.ConditionsAttrNameDataMem());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrValueTransDataMem>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrValueTransDataMem>(new dorrono.Data.Services.Data.Mem.ConditionsAttrValueTransDataMem());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrVisibilityDataMem>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrVisibilityDataMem>(new dorrono.Data.Services.Data.Mem.ConditionsAttrVisibilityDataMem());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<WPFFramework.ViewModel.FolderTree.Constraints.IDndHandler>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.ViewModel.FolderTree.Constraints.IDndHandler>(new WPFFramework.Services.DndHandler());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<ElementManagerControl.HelperClassen.IimosFavoriteList>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<ElementManagerControl.HelperClassen.IimosFavoriteList>(new ElementManagerControl.HelperClassen.dorronoFavoriteList());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<ElementManagerControl.HelperClassen.IimosDataList>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<ElementManagerControl.HelperClassen.IimosDataList>(new ElementManagerControl.HelperClassen.dorronoDataList());
            }

            dorrono.MVVMHelper.IMessageBroker messageBroker = null;
            if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
            {
                messageBroker = new dorrono.MVVMHelper.MessageBroker();
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.MVVMHelper.IMessageBroker>(messageBroker);
            }
            if (messageBroker != null)
            {
                messageBroker.AddReceiver<AutoCADInterface.Services.Message.IOrderDataWndSourceInitializedMessage>(OrderDataWindowSourceInitialized);
            }

            ReadApplicationSettingsFromIni();
            loadResources();

            // User-dependent settings are applied only when a connection is already registered;
            // this method does not open one.
            if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.Data.ISQLConnect>(out sqlConnect))
            {
                ElementManagerWindowViewModel.setUserDependingSettings(sqlConnect);
            }

            _orderDataView = new ElementManagerControl.View.OrderData.OrderDataMainWindowView();
            // emptyParameter is an empty string on every call; the remaining arguments carry the
            // stored layout, registry key, save flags and barcode.
            ElementManagerControl.ViewModel.Content.OrderData.OrderDataMainWindowViewModel viewModel = new ElementManagerControl.ViewModel.Content.OrderData.OrderDataMainWindowViewModel(_orderDataView, iMode, saveFlags, emptyParameter, guiSettings, adressSettings, widthSettings, regKey, barcode);
            if (viewModel != null)
            {
                viewModel.PreSelectElement(orderName, orderType);
                viewModel.SetControlSettings(controlSettings);
            }

            _orderDataView.DataContext = viewModel;
            _orderDataView.Closing += _orderDataView_Closing;

            bool? dialogResult = _orderDataView.ShowDialog();
            // dialogResult has a value after any normal close, so GUI settings and grid visibility
            // are saved on cancel as well. Address, width and the order are stored only on OK.
            if (dialogResult.HasValue)
            {
                controlSettings = viewModel.GetControlSettings();
                if (controlSettings != null)
                {
                    string settingsString = string.Empty;
                    foreach (KeyValuePair<string, bool> item in controlSettings)
                    {
                        // Serialized as 'key;True|key;False|' with a trailing '|', which
                        // GetDictFromValue reads back on the next run.
                        settingsString = settingsString + item.Key + ";" + item.Value.ToString() + "|";
                    }
                    Properties.Settings.Default.OrderDataGUISettings = settingsString;
                }

                if (settings != null)
                {
                    object settingValue = settings.GetSetting("IS_IMAGE_GRID_VISIBLE");
                    if (settingValue != null)
                    {
                        Properties.Settings.Default.IsOrderDataImageGridVisible = (bool)settingValue;
                    }
                }

                // Only OK sets retVal to 1 and writes the order back.
                if (dialogResult == true)
                {
                    retVal = 1;
                    Properties.Settings.Default.OrderDataAdressGUISettings = viewModel.GetAdressSettings();
                    Properties.Settings.Default.OrderDataWidthSettings = viewModel.GetSplitterWidth();

                    // Both modes store the new OrderKey in the same format as the input. Mode 1
                    // also stores the document manager, barcode and save options from the dialog,
                    // and returns OrderDiffType unchanged.
                    if (iMode == 0)
                    {
                        orderKey = "NAME:=" + viewModel.CurrentOrderToLoad + "|TYPE:=" + viewModel.CurrentOrderType + "|PRODUCTIONID:=" + viewModel.CurrentOrderProdID + "|";
                        SetParameterString("OrderKey", orderKey);
                    }
                    else
                    {
                        orderKey = "NAME:=" + viewModel.CurrentOrderToLoad + "|TYPE:=" + viewModel.CurrentOrderType + "|PRODUCTIONID:=" + viewModel.CurrentOrderProdID + "|";
                        SetParameterString("OrderKey", orderKey);
                        docManager = viewModel.GetSaveDocmanPrinciple();
                        SetParameterString("OrderDocManager", docManager);
                        barcode = viewModel.GetSaveBarcodePrinciple();
                        SetParameterString("OrderBarcode", barcode);
                        saveFlags = viewModel.GetSaveOptions();
                        SetParameterUInt("OrderSaveFlags", saveFlags);
                        SetParameterInt("OrderDiffType", diffType);
                    }
                }
            }

            viewModel.Dispose();
            _orderDataView = null;
            viewModel = null;

            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Saving property settings...");
            Properties.Settings.Default.Save();

            return retVal;
        }

        /// <summary>
        /// Shows the favourite principle selection, preselected from FavoriteKey, which uses the
        /// same NAME:=/TYPE:= format as OrderKey. On OK it stores the chosen name under
        /// FavoritePrinciple in the parameter dictionary and returns 1, otherwise 0. Settings are
        /// saved in both cases.
        /// </summary>
        internal int showSelectFavoritePrincipleDlg()
        {
            string favoriteType = string.Empty;
            string favoriteName = string.Empty;
            string favoriteKey = string.Empty;

            // A missing or non-string FavoriteKey means no preselection.
            if (!GetParameterString("FavoriteKey", out favoriteKey) || favoriteKey == null)
            {
                favoriteKey = string.Empty;
            }

            if (!string.IsNullOrEmpty(favoriteKey))
            {
                foreach (string part in favoriteKey.Split('|'))
                {
                    if (part.Contains("NAME:="))
                    {
                        favoriteName = part.Replace("NAME:=", "");
                    }
                    if (part.Contains("TYPE:="))
                    {
                        favoriteType = part.Replace("TYPE:=", "");
                    }
                }
            }

            WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
            if (dorronoInterface != null)
            {
                dorronoInterface.GetStandardRegKey(default(WPFFramework.Services.GetDorronoRegKey_Flags));
            }

            int retVal = 0;
            dorrono.Data.ISQLConnect sqlConnect = null;

            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrNameDataMem>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrNameDataMem>(new dorrono.Data.Services.Data.Mem.ConditionsAttrNameDataMem());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrValueTransDataMem>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrValueTransDataMem>(new dorrono.Data.Services.Data.Mem.ConditionsAttrValueTransDataMem());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrVisibilityDataMem>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.Services.Data.Mem.Constraints.IConditionsAttrVisibilityDataMem>(new dorrono.Data.Services.Data.Mem.ConditionsAttrVisibilityDataMem());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<WPFFramework.ViewModel.FolderTree.Constraints.IDndHandler>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.ViewModel.FolderTree.Constraints.IDndHandler>(new WPFFramework.Services.DndHandler());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<ElementManagerControl.HelperClassen.IimosFavoriteList>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<ElementManagerControl.HelperClassen.IimosFavoriteList>(new ElementManagerControl.HelperClassen.dorronoFavoriteList());
            }
            if (!dorrono.MVVMHelper.ServiceLocator.Has<ElementManagerControl.HelperClassen.IimosDataList>())
            {
                dorrono.MVVMHelper.ServiceLocator.Add<ElementManagerControl.HelperClassen.IimosDataList>(new ElementManagerControl.HelperClassen.dorronoDataList());
            }

            dorrono.MVVMHelper.IMessageBroker messageBroker = null;
            if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
            {
                messageBroker = new dorrono.MVVMHelper.MessageBroker();
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.MVVMHelper.IMessageBroker>(messageBroker);
            }
            if (messageBroker != null)
            {
                messageBroker.AddReceiver<ElementManagerControl.Services.Message.IFavoriteWindowSourceInitializedMessage>(FavoriteWindowSourceInitialized);
            }

            ReadApplicationSettingsFromIni();
            loadResources();

            if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.Data.ISQLConnect>(out sqlConnect))
            {
                ElementManagerWindowViewModel.setUserDependingSettings(sqlConnect);
            }

            _favPrincipleView = new ElementManagerControl.View.OrderData.FavoritePrincipleItemSelectView();
            // sqlConnect is null here when no connection is registered, and is passed to the view
            // model as it is.
            ElementManagerControl.ViewModel.Content.OrderData.FavoritePrincipleItemSelectViewModel viewModel = new ElementManagerControl.ViewModel.Content.OrderData.FavoritePrincipleItemSelectViewModel(_favPrincipleView, sqlConnect, favoriteType, favoriteName);
            _favPrincipleView.DataContext = viewModel;
            _favPrincipleView.Closing += _favoriteView_Closing;

            bool? dialogResult = _favPrincipleView.ShowDialog();
            // Only an explicit true stores the principle name; cancel leaves FavoritePrinciple as
            // it was.
            if (dialogResult == true)
            {
                retVal = 1;
                SetParameterString("FavoritePrinciple", viewModel.GetPrincipleName());
            }

            // UnInit runs first, then the Closing handler is detached, before the view model is
            // disposed.
            viewModel.UnInit();
            _favPrincipleView.Closing -= _favoriteView_Closing;
            viewModel.Dispose();
            _favPrincipleView = null;
            viewModel = null;

            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Saving property settings...");
            Properties.Settings.Default.Save();

            return retVal;
        }

        /// <summary>
        /// Resets persisted window and control settings. The default (zero) value resets every user
        /// setting; any other value is taken as flags, each bit selecting a group of property names
        /// whose defaults are restored. Returns false for an undefined value or when any property
        /// fails to reset. Settings are saved for every defined value.
        /// </summary>
        public bool ResetSettingsToDefault(int settingsType)
        {
            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("Commands.ResetSettingsToDefault(int): settingsType == {0}...", settingsType));

            // Enum.IsDefined accepts only values that are themselves named members. A combination
            // such as 1|2 passes only if the enum names that sum.
            bool retVal = Enum.IsDefined(typeof(ProjectPropertiesSettingsType), settingsType);
            if (dorrono.Base.dorronoLogging.CheckBool(retVal, dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Error, "Commands.ResetSettingsToDefault(int): settingsType is not defined in enum EnumShare.ProjectPropertiesSettingsType"))
            {
                List<string> propertyNames = null;
                ProjectPropertiesSettingsType type = (ProjectPropertiesSettingsType)Enum.ToObject(typeof(ProjectPropertiesSettingsType), settingsType);

                // Settings.Reset restores every property to its default, so propertyNames stays
                // null and the loop below is skipped.
                if (type == default(ProjectPropertiesSettingsType))
                {
                    Properties.Settings.Default.Reset();
                }
                else
                {
                    propertyNames = new List<string>();
                    // Bit 1 covers the element manager state: placement, splitters, control
                    // settings and image grid. For example, settingsType 128 resets only the five
                    // order-data properties.
                    if (type.HasFlag((ProjectPropertiesSettingsType)1))
                    {
                        propertyNames.AddRange(new string[] { "ElementManagerWindowPlacement", "ElementManagerSplitterValues", "ElementManagerControlSettings", "IsImageGridVisible" });
                    }
                    if (type.HasFlag((ProjectPropertiesSettingsType)2))
                    {
                        propertyNames.AddRange(new string[] { "BomReportWindowPlacement" });
                    }
                    if (type.HasFlag((ProjectPropertiesSettingsType)4))
                    {
                        propertyNames.AddRange(new string[] { "ConnectionScanDialogPlacement" });
                    }
                    if (type.HasFlag((ProjectPropertiesSettingsType)8))
                    {
                        propertyNames.AddRange(new string[] { "VariableDialogPlacement", "JsonPreviewDialogPlacement" });
                    }
                    if (type.HasFlag((ProjectPropertiesSettingsType)16))
                    {
                        propertyNames.AddRange(new string[] { "Dorrono360DialogPlacement" });
                    }
                    if (type.HasFlag((ProjectPropertiesSettingsType)32))
                    {
                        propertyNames.AddRange(new string[] { "CamReportWindowPlacement" });
                    }
                    if (type.HasFlag((ProjectPropertiesSettingsType)64))
                    {
                        propertyNames.AddRange(new string[] { "CutlistWindowPlacement", "CutlistTreeSelectionElements" });
                    }
                    if (type.HasFlag((ProjectPropertiesSettingsType)128))
                    {
                        propertyNames.AddRange(new string[] { "OrderDataWindowPlacement", "OrderDataGUISettings", "OrderDataAdressGUISettings", "OrderDataWidthSettings", "IsOrderDataImageGridVisible" });
                    }
                    if (type.HasFlag((ProjectPropertiesSettingsType)256))
                    {
                        propertyNames.AddRange(new string[] { "FeedbackDialogPlacement" });
                    }
                    if (type.HasFlag((ProjectPropertiesSettingsType)512))
                    {
                        propertyNames.AddRange(new string[] { "LicenseManagerDialogPlacement" });
                    }
                    if (type.HasFlag((ProjectPropertiesSettingsType)1024))
                    {
                        propertyNames.AddRange(new string[] { "FavoriteWindowPlacement" });
                    }
                }

                // Each property is reset on its own, so one failure does not stop the others.
                if (propertyNames != null)
                {
                    foreach (string propertyName in propertyNames)
                    {
                        try
                        {
                            // DefaultValue holds the serialized default text, and ChangeType
                            // converts it to the property type, for example "False" to a bool. A
                            // type that cannot be converted throws here; only that property is
                            // skipped and the result becomes false.
                            Properties.Settings.Default[propertyName] = Convert.ChangeType(Properties.Settings.Default.Properties[propertyName].DefaultValue, Properties.Settings.Default.Properties[propertyName].PropertyType);
                            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Commands.ResetSettingsToDefault(int): Default value successfully set for property " + propertyName.ToStringWithQuotationMarks());
                        }
                        catch (Exception exc)
                        {
                            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc, "Commands.ResetSettingsToDefault(int): Can't set default value for property " + propertyName.ToStringWithQuotationMarks());
                            retVal = false;
                        }
                    }
                }

                // Saved even when some properties failed, so the successful resets persist.
                Properties.Settings.Default.Save();
            }

            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "...Commands.ResetSettingsToDefault(int): res == " + retVal);

            return retVal;
        }

        /// <summary>
        /// Starts a bulk-insert session. It reuses a registered connection or connects with the
        /// DB_* settings, applies user-dependent settings and creates a new inserter bound to that
        /// connection, replacing any previous one. This method does not add a new connection to the
        /// locator. Returns 1, or 0 after logging an exception.
        /// </summary>
        public int CreateBulkInserter()
        {
            int retVal = 1;

            try
            {
                dorrono.MVVMHelper.IApplicationSettings settings = ReadApplicationSettingsFromIni();
                dorrono.Data.ISQLConnect sqlConnect = null;
                // A connection already in the locator is reused as it is, without checking its
                // state.
                if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.Data.ISQLConnect>(out sqlConnect))
                {
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Database-Connection found in ServiceLocator - no connect needed");
                }
                else
                {
                    using (new dorrono.Base.TimeSpanLog("Connect database"))
                    {
                        string server = settings.GetSetting("DB_SERVER") as string;
                        string database = settings.GetSetting("DB_DATABASE") as string;
                        string user = settings.GetSetting("DB_USER") as string;
                        string password = settings.GetSetting("DB_PASSWD") as string;
                        string loginMode = settings.GetSetting("DB_LOGINMODE") as string;
                        sqlConnect = ElementManagerWindowViewModel.ConnectToDatabase(server, database, user, password, loginMode);
                    }
                }

                // Applied to whichever connection was found or made.
                ElementManagerWindowViewModel.setUserDependingSettings(sqlConnect);

                // A previous inserter and any table it built are dropped here.
                _BulkInserter = new dorrono.Data.BulkInserter();
                _BulkInserter.setSqlConnect(sqlConnect);
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.CreateBulkInserter()");
            }

            return retVal;
        }

        /// <summary>
        /// Every BulkInserter* wrapper follows one rule: 0 when no inserter exists or the call
        /// throws, otherwise the inserter's own return value. The wrappers only forward their
        /// arguments, so any required call order is enforced by the inserter, not here.
        /// </summary>
        public int BulkInserterBuildDataTable()
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.BuildDataTable();
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.CreateBulkInserter()");
            }

            return retVal;
        }

        /// <summary>
        /// Column type and decimals are passed through as plain ints; their meaning is defined by
        /// the inserter.
        /// </summary>
        public int BulkInserterDataTableAddColumn(string ColumnName, int ColumnType, int ColumnDec, bool AllowNull)
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.DataTableAddColumn(ColumnName, ColumnType, ColumnDec, AllowNull);
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.CreateBulkInserter()");
            }

            return retVal;
        }

        /// <summary>
        /// Starts a new row in the inserter's table; the Fill* calls that follow fill its columns
        /// by name.
        /// </summary>
        public int BulkInserterDataTableNewRow()
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.DataTableNewRow();
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.BulkInserterDataTableNewRow()");
            }

            return retVal;
        }

        /// <summary>
        /// Adds the current row to the table.
        /// </summary>
        public int BulkInserterDataTableAddRow()
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.DataTableAddRow();
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.BulkInserterDataTableAddRow()");
            }

            return retVal;
        }

        /// <summary>
        /// Finishes the data table; the return value is the inserter's own.
        /// </summary>
        public int BulkInserterDataTableFinish()
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.DataTableFinish();
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.BulkInserterDataTableFinish()");
            }

            return retVal;
        }

        /// <summary>
        /// Fills the named column of the current row with a string, as returned by the inserter.
        /// </summary>
        public int BulkInserterDataTableFillRowColumnString(string ColumnName, string ColumnContent)
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.DataTableFillRowColumnString(ColumnName, ColumnContent);
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.BulkInserterDataTableFillRowColumnString()");
            }

            return retVal;
        }

        /// <summary>
        /// Integer variant of the column fill.
        /// </summary>
        public int BulkInserterDataTableFillRowColumnInt(string ColumnName, int ColumnContent)
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.DataTableFillRowColumnInt(ColumnName, ColumnContent);
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.BulkInserterDataTableFillRowColumnInt()");
            }

            return retVal;
        }

        /// <summary>
        /// DateTime variant; COM callers marshal their date value into a DateTime.
        /// </summary>
        public int BulkInserterDataTableFillRowColumnDateTime(string ColumnName, DateTime ColumnContent)
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.DataTableFillRowColumnDateTime(ColumnName, ColumnContent);
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.BulkInserterDataTableFillRowColumnDateTime()");
            }

            return retVal;
        }

        /// <summary>
        /// Bool variant of the column fill.
        /// </summary>
        public int BulkInserterDataTableFillRowColumnBool(string ColumnName, bool ColumnContent)
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.DataTableFillRowColumnBool(ColumnName, ColumnContent);
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.BulkInserterDataTableFillRowColumnBool()");
            }

            return retVal;
        }

        /// <summary>
        /// Decimal variant of the column fill.
        /// </summary>
        public int BulkInserterDataTableFillRowColumnDecimal(string ColumnName, decimal ColumnContent)
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.DataTableFillRowColumnDecimal(ColumnName, ColumnContent);
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.BulkInserterDataTableFillRowColumnDecimal()");
            }

            return retVal;
        }

        /// <summary>
        /// Double variant of the column fill.
        /// </summary>
        public int BulkInserterDataTableFillRowColumnDouble(string ColumnName, double ColumnContent)
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.DataTableFillRowColumnDouble(ColumnName, ColumnContent);
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.BulkInserterDataTableFillRowColumnDouble()");
            }

            return retVal;
        }

        /// <summary>
        /// Guid variant of the column fill.
        /// </summary>
        public int BulkInserterDataTableFillRowColumnGuid(string ColumnName, Guid ColumnContent)
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.DataTableFillRowColumnGuid(ColumnName, ColumnContent);
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.BulkInserterDataTableFillRowColumnGuid()");
            }

            return retVal;
        }

        /// <summary>
        /// Writes the collected rows to the named destination table; the name is passed on
        /// unchanged.
        /// </summary>
        public int BulkInserterBulkInsert(string sDestinationTableName)
        {
            int retVal = 1;

            try
            {
                if (_BulkInserter != null)
                {
                    retVal = _BulkInserter.BulkInsert(sDestinationTableName);
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception exc)
            {
                retVal = 0;
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.BulkInserterBulkInsert()");
            }

            return retVal;
        }

        /// <summary>
        /// Hands the JSON text to a new RequestReceiver and returns its result. A null string or an
        /// exception returns 0.
        /// </summary>
        public int receiveJsonRequest(string jsonString)
        {
            int retVal = 0;

            try
            {
                if (jsonString != null)
                {
                    retVal = new dorronoManager.RequestReceiver.RequestReceiver().receiveRequest(jsonString);
                }
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.receiveJsonRequest()");
            }

            return retVal;
        }

        /// <summary>
        /// Same as receiveJsonRequest, but also returns the receiver's JsonResponse. The response
        /// stays empty when the request is null or the call throws before the response is read.
        /// </summary>
        public int receiveJsonRequestResp(string jsonString, out string jsonStringResponce)
        {
            int retVal = 0;
            jsonStringResponce = "";

            try
            {
                if (jsonString != null)
                {
                    dorronoManager.RequestReceiver.RequestReceiver receiver = new dorronoManager.RequestReceiver.RequestReceiver();
                    retVal = receiver.receiveRequest(jsonString);
                    jsonStringResponce = receiver.JsonResponse;
                }
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)2, exc, "Error in Commands.receiveJsonRequestResp()");
            }

            return retVal;
        }

        /// <summary>
        /// Returns -1 for every supplier and has no other effect.
        /// </summary>
        public int ShowDco(string supplier)
        {
            return -1;
        }

        /// <summary>
        /// Overload for callers that do not need the transfer path.
        /// </summary>
        private dorrono.MVVMHelper.IApplicationSettings InitForIfurn()
        {
            string importExportPath;
            return InitForIfurn(out importExportPath);
        }

        /// <summary>
        /// Fills the settings with IFURN_-prefixed proxy and folder values from the ini. It also
        /// stores the host directories (and the FormatPath fields), the temp and report paths, the
        /// ORDERMANAGER transfer path returned through importExportPath, and a set of formatted
        /// directories from DORRONO-SETTINGS. Returns the shared settings object.
        /// </summary>
        private dorrono.MVVMHelper.IApplicationSettings InitForIfurn(out string importExportPath)
        {
            importExportPath = string.Empty;

            WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
            dorrono.MVVMHelper.IApplicationSettings settings = ReadApplicationSettingsFromIni();

            if (dorronoInterface != null)
            {
                string strValue = string.Empty;

                // Each ini value is stored only on a positive result; the same strValue local is
                // reused for every key.
                if (dorronoInterface.GetDorronoIniSetting("iFURN", "IFURNONLINEIMPORTFOLDERNAME", "", out strValue) > 0)
                {
                    settings.SetSetting("IFURN_FOLDERNAME", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("iFURN", "Proxy_Server", "", out strValue) > 0)
                {
                    settings.SetSetting("IFURN_PROXY_SERVER", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("iFURN", "Proxy_Port", "", out strValue) > 0)
                {
                    settings.SetSetting("IFURN_PROXY_PORT", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("iFURN", "Proxy_User", "", out strValue) > 0)
                {
                    settings.SetSetting("IFURN_PROXY_USER", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("iFURN", "Proxy_Password", "", out strValue) > 0)
                {
                    settings.SetSetting("IFURN_PROXY_PWD", strValue, isSaved: false);
                }

                // DORRONO, CONFIG and SYS are read into fields before the FormatPath calls below,
                // so their placeholders resolve.
                if (dorronoInterface.GetDorronoEnvSetting("DORRONO", out dorronoPath) > 0)
                {
                    settings.SetSetting("IMOSPATH_DORRONO", dorronoPath, isSaved: false);
                }
                if (dorronoInterface.GetDorronoEnvSetting("CONFIG", out cfgPath) > 0)
                {
                    settings.SetSetting("CONFIGPATH", cfgPath);
                }
                if (dorronoInterface.GetDorronoEnvSetting("SYS", out sysPath) > 0)
                {
                    settings.SetSetting("IMOSPATH_SYS", sysPath, isSaved: false);
                    string ictPath = System.IO.Path.Combine(sysPath, "ICT");
                    settings.SetSetting("ICT_SAVEPATH", ictPath);
                }
                // The temp folder becomes report output, RDL path, RDL save path and temp path,
                // always with a trailing backslash.
                if (dorronoInterface.GetDorronoEnvSetting("TEMP", out tempPath) > 0)
                {
                    tempPath = FormatPath(tempPath, true);
                    if (!tempPath.EndsWith("\\"))
                    {
                        tempPath += "\\";
                    }
                    settings.SetSetting("PATH_REPORTOUTPUT", tempPath);
                    settings.SetSetting("RDL_PATH", tempPath);
                    settings.SetSetting("IMOSPATH_TEMP", tempPath, isSaved: false);
                    settings.SetSetting("RDL_SAVEPATH", tempPath);
                }

                // importExportPath stays empty when the key is absent; otherwise it is formatted
                // as a directory.
                if (dorronoInterface.GetDorronoIniSetting("ORDERMANAGER", "TRANSFERPATH", "", out importExportPath) > 0)
                {
                    importExportPath = FormatPath(importExportPath, true);
                    settings.SetSetting("TRANSFERPATH", importExportPath, isSaved: false);
                }

                // Every DORRONO-SETTINGS path below is formatted as a directory, so each ends in a
                // backslash and is upper case apart from the substituted parts.
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "BESCHLAGDWG", "", out strValue) > 0)
                {
                    strValue = FormatPath(strValue, true);
                    settings.SetSetting("IMOSPATH_BESCHLAGDWG", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "VRMLTEXTURURL", "", out strValue) > 0)
                {
                    strValue = FormatPath(strValue, true);
                    settings.SetSetting("IMOSPATH_VRMLTEXTURURL", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "DESCRIPTORPATH", "", out strValue) > 0)
                {
                    strValue = FormatPath(strValue, true);
                    settings.SetSetting("IMOSPATH_DESCRIPTOR", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "SLDPATH", "", out strValue) > 0)
                {
                    strValue = FormatPath(strValue, true);
                    settings.SetSetting("IMOSPATH_SLD", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "HATCHPATTERNPATH", "", out strValue) > 0)
                {
                    strValue = FormatPath(strValue, true);
                    settings.SetSetting("IMOSPATH_HATCHPATTERN", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "CONNECTOR_PATH", "", out strValue) > 0)
                {
                    strValue = FormatPath(strValue, true);
                    settings.SetSetting("IMOSPATH_CONNECTOR", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "FXFPATH", "", out strValue) > 0)
                {
                    strValue = FormatPath(strValue, true);
                    settings.SetSetting("IMOSPATH_FXF", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "KAUFTEIL", "", out strValue) > 0)
                {
                    strValue = FormatPath(strValue, true);
                    settings.SetSetting("IMOSPATH_KAUFTEIL", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "PROJECT_PATH", "", out strValue) > 0)
                {
                    strValue = FormatPath(strValue, true);
                    settings.SetSetting("PATH_IMORDER", strValue, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "PICTUREDIR", "", out strValue) > 0)
                {
                    strValue = FormatPath(strValue, true);
                    settings.SetSetting("IMOSPATH_PICTURE", strValue, isSaved: false);
                    // For example, a formatted PICTUREDIR of C:\PIC\ gives CATALOG_IMAGEPATH
                    // C:\PIC\img\catalog\. The concatenation relies on the trailing backslash that
                    // FormatPath adds.
                    strValue += "img\\catalog\\";
                    settings.SetSetting("CATALOG_IMAGEPATH", strValue);
                }
            }

            return settings;
        }

        /// <summary>
        /// Starts the import service for an XML file and a supplier. It fills the settings, copies
        /// the ini user and password into them, makes sure a database connection is registered,
        /// loads resources, and starts the service with a completion callback that only logs. The
        /// return value stays -1 on every path; the outcome is visible only in the log. Without a
        /// host interface nothing starts.
        /// </summary>
        public int StartIfurn(string xmlFilePath, string supplier)
        {
            int retVal = -1;
            dorrono.Data.ISQLConnect sqlConnect = null;
            string importExportPath = string.Empty;

            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("Start StartIfurn({0},{1})...", xmlFilePath.ToStringWithQuotationMarks(), supplier.ToStringWithQuotationMarks()));

            try
            {
                WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
                dorrono.MVVMHelper.IApplicationSettings settings = InitForIfurn(out importExportPath);

                if (dorronoInterface != null)
                {
                    string strValue = string.Empty;
                    // User and password come straight from the ini here, instead of from the
                    // read/write bracket used by ShowIfurnConnectorDialog.
                    if (dorronoInterface.GetDorronoIniSetting("iFURN", "User", "", out strValue) > 0)
                    {
                        settings.SetSetting("IFURN_USER", strValue, isSaved: false);
                    }
                    if (dorronoInterface.GetDorronoIniSetting("iFURN", "Password", "", out strValue) > 0)
                    {
                        settings.SetSetting("IFURN_PASSWORD", strValue, isSaved: false);
                    }

                    // The connection made here is registered, so later calls reuse it.
                    if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.Data.ISQLConnect>(out sqlConnect))
                    {
                        string server = (string)settings.GetSetting("DB_SERVER");
                        string database = (string)settings.GetSetting("DB_DATABASE");
                        string user = (string)settings.GetSetting("DB_USER");
                        string password = (string)settings.GetSetting("DB_PASSWD");
                        bool loginMode;
                        int loginModeValue;
                        if (int.TryParse((string)settings.GetSetting("DB_LOGINMODE"), out loginModeValue))
                        {
                            loginMode = loginModeValue > 0;
                        }
                        else
                        {
                            loginMode = false;
                        }

                        dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "CalculateOrder->Connect database");
                        sqlConnect = new dorrono.Data.SQLConnect();
                        sqlConnect.Connect(server, database, user, password, loginMode);
                        dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.ISQLConnect>(sqlConnect);
                    }

                    // Applied to the found or new connection before any view is built.
                    ElementManagerWindowViewModel.setUserDependingSettings(sqlConnect);

                    dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "Start iFurnConnectView ");

                    loadResources();

                    // A null or empty supplier is passed on as "0".
                    if (string.IsNullOrEmpty(supplier))
                    {
                        supplier = "0";
                    }

                    // Connect handler and service share the same WebConnect instance; the handler
                    // also receives the XML file, settings and host interface.
                    WPFFramework.ViewModel.iFurn.WebConnect webConnect = new WPFFramework.ViewModel.iFurn.WebConnect();
                    WPFFramework.Services.IFurn.IFurnConnectHandler connectHandler = new WPFFramework.Services.IFurn.IFurnConnectHandler(webConnect, xmlFilePath, settings, dorronoInterface);
                    new WPFFramework.Services.IFurn.IFurnService(webConnect, connectHandler, "Deprecated").Start(supplier, true, (exRes, success) =>
                    {
                        if (exRes != null)
                        {
                            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)11, exRes, "Commands.StartIfurn() " + exRes.Message);
                        }
                        dorrono.Base.dorronoLogging.LogFmt((dorrono.Base.CoderE)11, dorrono.Base.SeverityE.Info, "Commands.StartIfurn() END: {0}", success ? "Sucess" : "Abort");
                    });
                }
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }

            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("...End StartIfurn(...), ReturnValue={0}", retVal));

            return retVal;
        }

        /// <summary>
        /// Requires a non-null id; null logs an error and returns -1. Otherwise it fills the
        /// settings, wraps the connector dialog in the ini user/password read and write-back, and
        /// returns 1 or 0 from the dialog, or -1 for a null result. Exceptions are not caught here.
        /// </summary>
        public int ShowIfurnConnectorDialog(string uniqID)
        {
            int retVal = -1;

            if (dorrono.Base.dorronoLogging.CheckBool(uniqID != null, dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Error, "Commands.ShowIfurnConnectorDialog(string): Parameter \"uniqID\" == <null>"))
            {
                InitForIfurn();

                // The write-back runs on dispose, after the dialog closes, so values changed in
                // the dialog reach the ini.
                using (new dorrono.Base.InFktWithObject<WPFFramework.Services.dorronoCfgInterface>(ReadIfurnUserPasswordFromIni, WriteIfurnUserPasswordToIni, new WPFFramework.Services.dorronoCfgInterface()))
                {
                    WPFFramework.View.iFurn.iFurnConnectorView view = new WPFFramework.View.iFurn.iFurnConnectorView();
                    WPFFramework.ViewModel.iFurn.iFurnConnectorViewModel viewModel = new WPFFramework.ViewModel.iFurn.iFurnConnectorViewModel(uniqID);
                    view.DataContext = viewModel;

                    bool? dialogResult = view.ShowDialog();
                    if (dialogResult.HasValue)
                    {
                        retVal = dialogResult.Value ? 1 : 0;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Recalculates prices and runs the order checks for one order. Under the calculation
        /// dongle feature it fills settings, makes sure a connection exists and finds the user's
        /// calculation principle. If the order's calc scheme exists, it prices articles, runs the
        /// new-element and order-step checks and resets the calculation flag. Returns 1 only when
        /// that scheme path completes; otherwise -1. A null host interface throws inside the try
        /// and also gives -1.
        /// </summary>
        public int CalculateOrder(string orderName, int orderId)
        {
            int retVal = -1;

            try
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("Start CalculateOrder({0})...", orderName.ToStringWithQuotationMarks()));

                WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
                // The gate uses the host's live feature check; a failed check logs an error and
                // leaves the result at -1.
                if (dorrono.Base.dorronoLogging.CheckBool(dorronoInterface.HardlockCheck(WPFFramework.Services.HardlockFeatureId.FID_KALKULATION) == 1, dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Error, "HardlockFeatureId.FID_KALKULATION not present!"))
                {
                    dorrono.Data.ISQLConnect sqlConnect = null;
                    string userCalcPrinciple = string.Empty;
                    string priceWebRequestUrl = string.Empty;

                    dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "CalculateOrder->ReadSettings");
                    dorrono.MVVMHelper.IApplicationSettings settings = ReadApplicationSettingsFromIni();

                    // Unlike InitForReport, these paths come from DORRONO-SETTINGS ini keys and
                    // are stored unformatted. They still overwrite the FormatPath fields used
                    // further down.
                    if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "DORRONO", "", out dorronoPath) > 0)
                    {
                        settings.SetSetting("IMOSPATH_DORRONO", dorronoPath, isSaved: false);
                    }
                    if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "CONFIG", "", out cfgPath) > 0)
                    {
                        settings.SetSetting("CONFIGPATH", cfgPath);
                    }
                    if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "SYS", "", out sysPath) > 0)
                    {
                        settings.SetSetting("IMOSPATH_SYS", sysPath, isSaved: false);
                    }
                    if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "TEMP", "", out tempPath) > 0)
                    {
                        settings.SetSetting("IMOSPATH_TEMP", tempPath, isSaved: false);
                    }

                    // The project path is formatted with the field values just read.
                    string projectPath = string.Empty;
                    if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "PROJECT_PATH", "", out projectPath) > 0)
                    {
                        projectPath = FormatPath(projectPath, true);
                        settings.SetSetting("PATH_IMORDER", projectPath);
                    }

                    string picturePath = string.Empty;
                    if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "PICTUREDIR", "", out picturePath) > 0)
                    {
                        picturePath = FormatPath(picturePath, true);
                        settings.SetSetting("IMOSPATH_PICTURE", picturePath, isSaved: false);
                        // CATALOG_IMAGEPATH is the formatted picture folder plus img\catalog\.
                        // picturePath keeps that longer value for the order checks below, and
                        // stays empty when the key is absent.
                        picturePath += "img\\catalog\\";
                        settings.SetSetting("CATALOG_IMAGEPATH", picturePath);
                    }

                    string xmlDir;
                    string language = settings.GetSetting("LANGUAGE") as string;
                    // Variable-text language keys are loaded only when a language is known,
                    // XML_DIR is set and not blank, and the shared list is still empty, so a
                    // filled list is not loaded again.
                    if (!string.IsNullOrEmpty(language) && (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "XML_DIR", "", out xmlDir) > 0) && !string.IsNullOrWhiteSpace(xmlDir))
                    {
                        xmlDir = FormatPath(xmlDir, true);
                        settings.SetSetting("VARTEXT_XMLPATH", xmlDir);
                        if (WPFFramework.HelperClassen.Administration.VartextXmlHelper.vartextlist.Count() <= 0)
                        {
                            WPFFramework.HelperClassen.Administration.VartextXmlHelper.GetVartextLanguageKeys(xmlDir, language);
                        }
                    }

                    string iniValue;
                    if ((dorronoInterface.GetDorronoIniSetting("ORDERMANAGER", "CALCTIMEMODE", "", out iniValue) > 0) && !string.IsNullOrEmpty(iniValue))
                    {
                        settings.SetSetting("CALCTIMEMODE", iniValue);
                    }
                    // GLOBAL_MWST falls back to "19" when the ini value is missing or blank.
                    // ENABLE_PRICE_WEBREQUEST falls back to "0" and HTTP_PRICE_WEBREQUEST to an
                    // empty string.
                    if ((dorronoInterface.GetDorronoIniSetting("ORDERMANAGER", "MWST", "", out iniValue) > 0) && !string.IsNullOrWhiteSpace(iniValue))
                    {
                        settings.SetSetting("GLOBAL_MWST", iniValue);
                    }
                    else
                    {
                        settings.SetSetting("GLOBAL_MWST", "19");
                    }
                    // The web-request settings are always written, so an old value from an earlier
                    // call cannot remain.
                    if ((dorronoInterface.GetDorronoIniSetting("ORDERMANAGER", "ENABLE_PRICE_WEBREQUEST", "", out iniValue) > 0) && !string.IsNullOrWhiteSpace(iniValue))
                    {
                        settings.SetSetting("ENABLE_PRICE_WEBREQUEST", iniValue);
                    }
                    else
                    {
                        settings.SetSetting("ENABLE_PRICE_WEBREQUEST", "0");
                    }
                    if ((dorronoInterface.GetDorronoIniSetting("ORDERMANAGER", "HTTP_PRICE_WEBREQUEST", "", out iniValue) > 0) && !string.IsNullOrWhiteSpace(iniValue))
                    {
                        settings.SetSetting("HTTP_PRICE_WEBREQUEST", iniValue);
                        priceWebRequestUrl = iniValue;
                    }
                    else
                    {
                        settings.SetSetting("HTTP_PRICE_WEBREQUEST", "");
                    }

                    // Same connect-if-absent pattern as LoadDorrono. The new connection is
                    // registered, so later calls reuse it.
                    if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.Data.ISQLConnect>(out sqlConnect))
                    {
                        string server = (string)settings.GetSetting("DB_SERVER");
                        string database = (string)settings.GetSetting("DB_DATABASE");
                        string user = (string)settings.GetSetting("DB_USER");
                        string password = (string)settings.GetSetting("DB_PASSWD");
                        bool loginMode;
                        int loginModeValue;
                        if (int.TryParse((string)settings.GetSetting("DB_LOGINMODE"), out loginModeValue))
                        {
                            loginMode = loginModeValue > 0;
                        }
                        else
                        {
                            loginMode = false;
                        }

                        dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "CalculateOrder->Connect database");
                        sqlConnect = new dorrono.Data.SQLConnect();
                        sqlConnect.Connect(server, database, user, password, loginMode);
                        dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.ISQLConnect>(sqlConnect);
                    }

                    // The calculation user is the configured DB_USER, or the database's system
                    // user when that is empty.
                    string dbUser = (string)settings.GetSetting("DB_USER");
                    string calcUser = string.Empty;
                    if (string.IsNullOrEmpty(dbUser))
                    {
                        calcUser = sqlConnect.SelectSystemUser();
                    }
                    else
                    {
                        calcUser = dbUser;
                    }

                    // userCalcPrinciple stays empty without a connection. It is passed to both
                    // order checks.
                    if (sqlConnect != null)
                    {
                        userCalcPrinciple = new WPFFramework.HelperClassen.Database.DatabaseHelper(sqlConnect).GetUserCalcPrinciple(calcUser);
                    }

                    ElementManagerWindowViewModel.setUserDependingSettings(sqlConnect);

                    // An empty order name only logs an error and returns -1.
                    if (!string.IsNullOrEmpty(orderName))
                    {
                        ObservableCollection<WPFFramework.Model.Calculation.CheckArticleItemModel> catalogPriceArticles = new ObservableCollection<WPFFramework.Model.Calculation.CheckArticleItemModel>();
                        ObservableCollection<WPFFramework.Model.Calculation.CheckArticleItemModel> webRequestPriceArticles = new ObservableCollection<WPFFramework.Model.Calculation.CheckArticleItemModel>();
                        WPFFramework.HelperClassen.Database.DatabaseHelper databaseHelper = new WPFFramework.HelperClassen.Database.DatabaseHelper(sqlConnect);
                        WPFFramework.HelperClassen.Calculation.CalculationDatabaseHelper calcDatabaseHelper = new WPFFramework.HelperClassen.Calculation.CalculationDatabaseHelper(sqlConnect);
                        // Both flags are read from the dongle cache that KeepHardlockFeature can
                        // fill, not from the host check above. calculationAvailable false skips
                        // all pricing and checks.
                        bool noDorronoPlan = !WPFFramework.HelperClassen.DongleHelperClass.FeatureIdExists((WPFFramework.Services.HardlockFeatureId)46);
                        bool calculationAvailable = WPFFramework.HelperClassen.DongleHelperClass.FeatureIdExists(WPFFramework.Services.HardlockFeatureId.FID_KALKULATION);

                        // The cached feature decides whether any pricing runs, even though the
                        // host check at the top has already passed.
                        if (calculationAvailable)
                        {
                            // Without a calc scheme for the order nothing further runs, and -1 is
                            // returned.
                            dorrono.Data.Model.Organizer.CalcSheme calcSheme = calcDatabaseHelper.GetCalcShemeForOrder(orderId);
                            if (calcSheme != null)
                            {
                                databaseHelper.RetsetCalculationFlag(orderId);
                                ObservableCollection<WPFFramework.Model.Calculation.CheckArticleItemModel> articles = calcDatabaseHelper.GetAtrticlesForArticleCalc(orderName, orderId);

                                // For scheme modes 3 and 4 no whole-order calculation runs. Each
                                // article with its own principle is grouped by that principle's
                                // mode; other articles by the order scheme's mode. For example,
                                // with order mode 4, an article with a principle of mode 3 goes to
                                // the catalogue group and an article without a principle to the
                                // web-request group.
                                if (calcSheme.InitPriceMode == 3 || calcSheme.InitPriceMode == 4)
                                {
                                    foreach (WPFFramework.Model.Calculation.CheckArticleItemModel article in articles)
                                    {
                                        if (!string.IsNullOrEmpty(article.UserCalcPrinciple))
                                        {
                                            dorrono.Data.Model.Organizer.CalcSheme articleCalcSheme = new dorrono.Data.Model.Organizer.CalcSheme(sqlConnect);
                                            dorrono.Data.WhereTemplate whereName = new dorrono.Data.WhereTemplate();
                                            whereName.ID = "NAME";
                                            whereName.Value = article.UserCalcPrinciple;
                                            whereName.condition = default(dorrono.Data.WhereCondition);

                                            // Read returns the number of matching rows; an unknown
                                            // principle name, count 0, leaves the article in
                                            // neither group.
                                            if (articleCalcSheme.Read(new dorrono.Data.WhereTemplate[] { whereName }) > 0)
                                            {
                                                if (articleCalcSheme.InitPriceMode == 3)
                                                {
                                                    catalogPriceArticles.Add(article);
                                                }
                                                if (articleCalcSheme.InitPriceMode == 4)
                                                {
                                                    webRequestPriceArticles.Add(article);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (calcSheme.InitPriceMode == 3)
                                            {
                                                catalogPriceArticles.Add(article);
                                            }
                                            if (calcSheme.InitPriceMode == 4)
                                            {
                                                webRequestPriceArticles.Add(article);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // For any other scheme mode, the whole order is first
                                    // calculated through the library, which is then unloaded.
                                    // Afterwards each article is grouped by its own principle's
                                    // mode. Articles without a principle are looked up with their
                                    // empty name and stay ungrouped unless such a scheme exists.
                                    WPFFramework.HelperClassen.Calculation.InterfaceCalculation orderCalculation = new WPFFramework.HelperClassen.Calculation.InterfaceCalculation(orderName);
                                    orderCalculation.CalculatePriceForOrderDLL();
                                    orderCalculation.UnloadLib();

                                    foreach (WPFFramework.Model.Calculation.CheckArticleItemModel article in articles)
                                    {
                                        dorrono.Data.Model.Organizer.CalcSheme articleCalcSheme = new dorrono.Data.Model.Organizer.CalcSheme(sqlConnect);
                                        dorrono.Data.WhereTemplate whereName = new dorrono.Data.WhereTemplate();
                                        whereName.ID = "NAME";
                                        whereName.Value = article.UserCalcPrinciple;
                                        whereName.condition = default(dorrono.Data.WhereCondition);

                                        if (articleCalcSheme.Read(new dorrono.Data.WhereTemplate[] { whereName }) > 0)
                                        {
                                            if (articleCalcSheme.InitPriceMode == 3)
                                            {
                                                catalogPriceArticles.Add(article);
                                            }
                                            if (articleCalcSheme.InitPriceMode == 4)
                                            {
                                                webRequestPriceArticles.Add(article);
                                            }
                                        }
                                    }
                                }

                                // Catalogue prices are computed in one batch and written back per
                                // article with its id and order name; the list is cleared
                                // afterwards.
                                if (catalogPriceArticles != null)
                                {
                                    if (catalogPriceArticles.Count > 0)
                                    {
                                        WPFFramework.HelperClassen.Calculation.InterfaceCalculation catalogCalculation = new WPFFramework.HelperClassen.Calculation.InterfaceCalculation(orderName);
                                        catalogPriceArticles = catalogCalculation.CalculateArticleCatalogPrice(catalogPriceArticles);
                                        catalogCalculation.UnloadLib();

                                        foreach (WPFFramework.Model.Calculation.CheckArticleItemModel article in catalogPriceArticles)
                                        {
                                            calcDatabaseHelper.UpdateArticleCatalogPrice(article.dorronoId, article.Ordername, (double)article.CalcPrice);
                                        }
                                    }
                                    catalogPriceArticles.Clear();
                                }

                                // Web-request pricing runs only when at least one article was
                                // grouped for it.
                                if (webRequestPriceArticles != null && webRequestPriceArticles.Count > 0)
                                {
                                    WPFFramework.HelperClassen.Calculation.InterfaceCalculation webCalculation = new WPFFramework.HelperClassen.Calculation.InterfaceCalculation(orderName);
                                    // Web-request prices need both the URL and the order's
                                    // customer id. Each article with a non-empty PVarString is
                                    // priced by one request and written back; the others are
                                    // logged as errors.
                                    if (!string.IsNullOrEmpty(priceWebRequestUrl))
                                    {
                                        string customerId = new dorrono.Data.Model.Organizer.CmsIncidentAdress(sqlConnect).GetCustomerIDForOrder(sqlConnect, orderName);
                                        if (!string.IsNullOrEmpty(customerId))
                                        {
                                            foreach (WPFFramework.Model.Calculation.CheckArticleItemModel article in webRequestPriceArticles)
                                            {
                                                if (!string.IsNullOrEmpty(article.PVarString))
                                                {
                                                    double price = webCalculation.GetArticlePriceWebRequest(priceWebRequestUrl, article.PVarString, customerId);
                                                    calcDatabaseHelper.UpdateArticleCatalogPrice(article.dorronoId, article.Ordername, price);
                                                }
                                                else
                                                {
                                                    dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Error, "CalculateOrder -> pVarString for price Web request is empty for order: " + orderName);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Error, "CalculateOrder -> CustomerID for price Web request is empty for order: " + orderName);
                                        }
                                    }
                                    else
                                    {
                                        dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Error, "CalculateOrder -> Http Link for price Web request is empty !");
                                    }
                                }

                                // The checks run on the order's admin records loaded by order id,
                                // after pricing.
                                WPFFramework.HelperClassen.Calculation.IncidentDatabaseHelper incidentHelper = new WPFFramework.HelperClassen.Calculation.IncidentDatabaseHelper(sqlConnect);
                                WPFFramework.HelperClassen.Database.DatabaseHelper checkDatabaseHelper = new WPFFramework.HelperClassen.Database.DatabaseHelper(sqlConnect);
                                dorrono.Data.Model.Auftragsdaten.ProadminCollection proadminCollection = new dorrono.Data.Model.Auftragsdaten.ProadminCollection(sqlConnect);
                                // Sequence: load the records, reset their check flag, run the
                                // new-element check with the calculation and plan flags, run the
                                // order-step check, and reset the calculation flag once more.
                                proadminCollection.FillimosInfoCollectionDirect(orderId);
                                checkDatabaseHelper.ResetTheOrderCheckFlag(proadminCollection);
                                incidentHelper.CheckAllOrdersForNewElements(proadminCollection, picturePath, true, calculationAvailable, noDorronoPlan, userCalcPrinciple, false);
                                incidentHelper.CheckAllOrdersForOrderSteps(proadminCollection, true, userCalcPrinciple);
                                databaseHelper.RetsetCalculationFlag(orderId);
                                retVal = 1;
                            }
                        }
                        else
                        {
                            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Error, "CalculateOrder->Dongle Feature Calculation not available!");
                        }
                    }
                    else
                    {
                        dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Error, "CalculateOrder->Ordername is empty!");
                    }
                }

                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("...End CalculateOrder(...), ReturnValue={0}", retVal));
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }

            return retVal;
        }

        /// <summary>
        /// Records incident data for an order. It makes sure a connection exists, finds the user's
        /// calculation principle and fills paths and settings like CalculateOrder. It then marks
        /// every admin record of the order with CMS_Process = 1 and runs the new-element check and
        /// a corrupted-data check. Returns 1 when orderName is non-empty, else -1. There is no
        /// dongle gate; a null host interface throws and gives -1.
        /// </summary>
        public int SaveCmsIncident(string orderName, int orderId)
        {
            int retVal = -1;

            try
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("Start SaveCmsIncident({0})...", orderName.ToStringWithQuotationMarks()));

                WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
                dorrono.Data.ISQLConnect sqlConnect = null;
                string userCalcPrinciple = string.Empty;

                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "SaveCmsIncident->ReadSettings");
                dorrono.MVVMHelper.IApplicationSettings settings = ReadApplicationSettingsFromIni();

                // The user is read once and used both for connecting and for choosing the
                // calculation user.
                string user = (string)settings.GetSetting("DB_USER");
                string calcUser = string.Empty;
                if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.Data.ISQLConnect>(out sqlConnect))
                {
                    string server = (string)settings.GetSetting("DB_SERVER");
                    string database = (string)settings.GetSetting("DB_DATABASE");
                    string password = (string)settings.GetSetting("DB_PASSWD");
                    string loginModeString = (string)settings.GetSetting("DB_LOGINMODE");
                    bool loginMode;
                    int loginModeValue;
                    if (int.TryParse(loginModeString, out loginModeValue))
                    {
                        loginMode = loginModeValue > 0;
                    }
                    else
                    {
                        loginMode = false;
                    }

                    dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "SaveCmsIncident->Connect database");
                    sqlConnect = new dorrono.Data.SQLConnect();
                    sqlConnect.Connect(server, database, user, password, loginMode);
                    dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.ISQLConnect>(sqlConnect);
                }

                // An empty DB_USER falls back to the database's system user.
                if (string.IsNullOrEmpty(user))
                {
                    calcUser = sqlConnect.SelectSystemUser();
                }
                else
                {
                    calcUser = user;
                }

                userCalcPrinciple = new WPFFramework.HelperClassen.Database.DatabaseHelper(sqlConnect).GetUserCalcPrinciple(calcUser);

                ElementManagerWindowViewModel.setUserDependingSettings(sqlConnect);

                // These paths come from DORRONO-SETTINGS ini keys and also update the FormatPath
                // fields used for PICTUREDIR below.
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "DORRONO", "", out dorronoPath) > 0)
                {
                    settings.SetSetting("IMOSPATH_DORRONO", dorronoPath, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "CONFIG", "", out cfgPath) > 0)
                {
                    settings.SetSetting("CONFIGPATH", cfgPath);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "SYS", "", out sysPath) > 0)
                {
                    settings.SetSetting("IMOSPATH_SYS", sysPath, isSaved: false);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "TEMP", "", out tempPath) > 0)
                {
                    settings.SetSetting("IMOSPATH_TEMP", tempPath, isSaved: false);
                }

                string picturePath = string.Empty;
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "PICTUREDIR", "", out picturePath) > 0)
                {
                    picturePath = FormatPath(picturePath, true);
                    settings.SetSetting("IMOSPATH_PICTURE", picturePath, isSaved: false);
                    picturePath += "img\\catalog\\";
                    settings.SetSetting("CATALOG_IMAGEPATH", picturePath);
                }

                string xmlDir;
                string language = settings.GetSetting("LANGUAGE") as string;
                if (!string.IsNullOrEmpty(language) && (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "XML_DIR", "", out xmlDir) > 0) && !string.IsNullOrWhiteSpace(xmlDir))
                {
                    xmlDir = FormatPath(xmlDir, true);
                    settings.SetSetting("VARTEXT_XMLPATH", xmlDir);
                    if (WPFFramework.HelperClassen.Administration.VartextXmlHelper.vartextlist.Count() <= 0)
                    {
                        WPFFramework.HelperClassen.Administration.VartextXmlHelper.GetVartextLanguageKeys(xmlDir, language);
                    }
                }

                string iniValue;
                if ((dorronoInterface.GetDorronoIniSetting("ORDERMANAGER", "CALCTIMEMODE", "", out iniValue) > 0) && !string.IsNullOrEmpty(iniValue))
                {
                    settings.SetSetting("CALCTIMEMODE", iniValue);
                }
                if ((dorronoInterface.GetDorronoIniSetting("ORDERMANAGER", "MWST", "", out iniValue) > 0) && !string.IsNullOrWhiteSpace(iniValue))
                {
                    settings.SetSetting("GLOBAL_MWST", iniValue);
                }
                else
                {
                    settings.SetSetting("GLOBAL_MWST", "19");
                }

                // Pricing is not part of this path; only the new-element and corrupted-data checks
                // run.
                if (!string.IsNullOrEmpty(orderName))
                {
                    bool noDorronoPlan = !WPFFramework.HelperClassen.DongleHelperClass.FeatureIdExists((WPFFramework.Services.HardlockFeatureId)46);
                    bool calculationAvailable = WPFFramework.HelperClassen.DongleHelperClass.FeatureIdExists(WPFFramework.Services.HardlockFeatureId.FID_KALKULATION);
                    WPFFramework.HelperClassen.Calculation.IncidentDatabaseHelper incidentHelper = new WPFFramework.HelperClassen.Calculation.IncidentDatabaseHelper(sqlConnect);
                    WPFFramework.HelperClassen.Database.DatabaseHelper databaseHelper = new WPFFramework.HelperClassen.Database.DatabaseHelper(sqlConnect);
                    dorrono.Data.Model.Auftragsdaten.ProadminCollection proadminCollection = new dorrono.Data.Model.Auftragsdaten.ProadminCollection(sqlConnect);
                    proadminCollection.FillimosInfoCollectionDirect(orderId);
                    databaseHelper.ResetTheOrderCheckFlag(proadminCollection);

                    // Each record is cast to the concrete Proadmin type to set CMS_Process. An
                    // object of another IProadmin type would throw InvalidCastException and end
                    // the call with -1.
                    foreach (dorrono.Data.Model.Auftragsdaten.IProadmin proadmin in proadminCollection.GetimosDataCollection())
                    {
                        ((dorrono.Data.Model.Auftragsdaten.Proadmin)proadmin).CMS_Process = 1;
                    }

                    dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "SaveCmsIncident->CheckOrderForNewElements");
                    // Runs with the CMS flag set on every record; the trailing false argument is
                    // the same as in CalculateOrder.
                    incidentHelper.CheckAllOrdersForNewElements(proadminCollection, picturePath, true, calculationAvailable, noDorronoPlan, userCalcPrinciple, false);
                    incidentHelper.CheckForCorruptedData();
                    retVal = 1;
                }

                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("...End SaveCmsIncident(...), ReturnValue={0}", retVal));
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }

            return retVal;
        }

        /// <summary>
        /// Deletes the incident objects that depend on an order. Returns 1 when orderName is
        /// non-empty, -1 otherwise or on error.
        /// </summary>
        public int DeleteCmsIncident(string orderName, int orderId)
        {
            int retVal = -1;

            try
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("Start DeleteCmsIncident({0})...", orderName.ToStringWithQuotationMarks()));

                // The host interface is resolved so that ReadApplicationSettingsFromIni can fill
                // the database values.
                GetDorronoAPIAutoCadInterface();
                dorrono.Data.ISQLConnect sqlConnect = null;

                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "CalculateOrder->ReadSettings");
                dorrono.MVVMHelper.IApplicationSettings settings = ReadApplicationSettingsFromIni();

                if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.Data.ISQLConnect>(out sqlConnect))
                {
                    string server = (string)settings.GetSetting("DB_SERVER");
                    string database = (string)settings.GetSetting("DB_DATABASE");
                    string user = (string)settings.GetSetting("DB_USER");
                    string password = (string)settings.GetSetting("DB_PASSWD");
                    bool loginMode;
                    int loginModeValue;
                    if (int.TryParse((string)settings.GetSetting("DB_LOGINMODE"), out loginModeValue))
                    {
                        loginMode = loginModeValue > 0;
                    }
                    else
                    {
                        loginMode = false;
                    }

                    dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "DeleteCmsIncident->Connect database");
                    sqlConnect = new dorrono.Data.SQLConnect();
                    sqlConnect.Connect(server, database, user, password, loginMode);
                    dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.ISQLConnect>(sqlConnect);
                }

                ElementManagerWindowViewModel.setUserDependingSettings(sqlConnect);

                // An empty order name only logs an error and leaves -1.
                if (!string.IsNullOrEmpty(orderName))
                {
                    WPFFramework.HelperClassen.Database.DatabaseHelper databaseHelper = new WPFFramework.HelperClassen.Database.DatabaseHelper(sqlConnect);
                    dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "DeleteCmsIncident->DeleteDependingIncidentOrderObjects");
                    databaseHelper.DeleteDependingIncidentOrderObjects(orderName, orderId);
                    retVal = 1;
                }
                else
                {
                    dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Error, "DeleteCmsIncident->Ordername is empty!");
                }

                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("...End DeleteCmsIncident(...), ReturnValue={0}", retVal));
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the length of the next order id drawn from the given range, and the id itself
        /// through orderId; for example "A00042" returns 6 and an empty id returns 0. Returns -1
        /// with an empty id when no connection is available, the helper returns null, or an error
        /// occurs.
        /// </summary>
        public int GetNextOrderIdFromRange(out string orderId, string rangeId)
        {
            orderId = string.Empty;
            int retVal = -1;
            dorrono.Data.ISQLConnect sqlConnect = null;

            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Start GetNextOrderId(out string)...");

            try
            {
                WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
                dorrono.MVVMHelper.IApplicationSettings settings = ReadApplicationSettingsFromIni();

                // Short-circuit: with no host interface the locator is not asked at all, so
                // sqlConnect stays null and nothing is drawn. A connection is created only when a
                // host interface exists and none is registered.
                if ((dorronoInterface != null) && !dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.Data.ISQLConnect>(out sqlConnect))
                {
                    string server = (string)settings.GetSetting("DB_SERVER");
                    string database = (string)settings.GetSetting("DB_DATABASE");
                    string user = (string)settings.GetSetting("DB_USER");
                    string password = (string)settings.GetSetting("DB_PASSWD");
                    bool loginMode;
                    int loginModeValue;
                    if (int.TryParse((string)settings.GetSetting("DB_LOGINMODE"), out loginModeValue))
                    {
                        loginMode = loginModeValue > 0;
                    }
                    else
                    {
                        loginMode = false;
                    }

                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "GetNextOrderId(...): Connect database");
                    sqlConnect = new dorrono.Data.SQLConnect();
                    sqlConnect.Connect(server, database, user, password, loginMode);
                    dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Data.ISQLConnect>(sqlConnect);
                }

                // With a host interface and a registered connection, that connection is used as it
                // is.
                if (sqlConnect != null)
                {
                    WPFFramework.HelperClassen.Database.DatabaseHelper databaseHelper = new WPFFramework.HelperClassen.Database.DatabaseHelper(sqlConnect);
                    orderId = databaseHelper.GetNextOrderIdFromRange(rangeId);
                    // A null id from the helper counts as failure and is reported as an empty
                    // string.
                    if (orderId == null)
                    {
                        orderId = string.Empty;
                    }
                    else
                    {
                        retVal = orderId.Length;
                    }
                }
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);
            }

            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("...End GetNextOrderId({0}), ReturnValue={1}", orderId.ToStringWithQuotationMarks(), retVal));

            return retVal;
        }

        /// <summary>
        /// Detaches the placement receiver and stores the window placement under
        /// CutlistWindowPlacement; showcfgDlg saves it after the dialog.
        /// </summary>
        private void _cfgView_Closing(object sender, CancelEventArgs e)
        {
            dorrono.MVVMHelper.IMessageBroker messageBroker = null;
            if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
            {
                messageBroker.RemoveReceiver<AutoCADInterface.Services.Message.ICutlistWindowSourceInitializedMessage>(CutlisttoolWindowSourceInitialized);
            }

            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "Setting property \"CfgWindowPlacement\"...");
            Properties.Settings.Default.CutlistWindowPlacement = dorrono.Base.WindowPlacement.GetPlacement(_cfgView);
        }

        /// <summary>
        /// Detaches the order-data receiver and stores the placement under
        /// OrderDataWindowPlacement; showOrderDataDlg saves it after the dialog.
        /// </summary>
        private void _orderDataView_Closing(object sender, CancelEventArgs e)
        {
            dorrono.MVVMHelper.IMessageBroker messageBroker = null;
            if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
            {
                messageBroker.RemoveReceiver<AutoCADInterface.Services.Message.IOrderDataWndSourceInitializedMessage>(OrderDataWindowSourceInitialized);
            }

            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "Setting property \"OrderDataWindowPlacement\"...");
            Properties.Settings.Default.OrderDataWindowPlacement = dorrono.Base.WindowPlacement.GetPlacement(_orderDataView);
        }

        /// <summary>
        /// Detaches the favourite receiver and stores the placement under FavoriteWindowPlacement.
        /// showSelectFavoritePrincipleDlg also removes this handler explicitly before disposing.
        /// </summary>
        private void _favoriteView_Closing(object sender, CancelEventArgs e)
        {
            dorrono.MVVMHelper.IMessageBroker messageBroker = null;
            if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
            {
                messageBroker.RemoveReceiver<ElementManagerControl.Services.Message.IFavoriteWindowSourceInitializedMessage>(FavoriteWindowSourceInitialized);
            }

            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "Setting property \"FavoriteWindowPlacement\"...");
            Properties.Settings.Default.FavoriteWindowPlacement = dorrono.Base.WindowPlacement.GetPlacement(_favPrincipleView);
        }

        /// <summary>
        /// Restores the stored placement once the window handle exists, and only while _cfgView is
        /// set and a placement has been stored.
        /// </summary>
        private void CutlisttoolWindowSourceInitialized(AutoCADInterface.Services.Message.ICutlistWindowSourceInitializedMessage message)
        {
            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "Commands: CutlisttoolWindowSourceInitialized(ICutlistWindowSourceInitializedMessage)");

            if ((_cfgView != null) && !string.IsNullOrEmpty(Properties.Settings.Default.CutlistWindowPlacement))
            {
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "Getting property \"CutlistWindowPlacement\"...");
                dorrono.Base.WindowPlacement.SetPlacement(_cfgView, Properties.Settings.Default.CutlistWindowPlacement);
            }
        }

        /// <summary>
        /// Same restore rule for the order data window. The about dialog attaches this receiver
        /// too, but with _orderDataView null it does nothing there.
        /// </summary>
        private void OrderDataWindowSourceInitialized(AutoCADInterface.Services.Message.IOrderDataWndSourceInitializedMessage message)
        {
            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "Commands: OrderDataWindowSourceInitialized(IOrderDataWndSourceInitializedMessage)");

            if ((_orderDataView != null) && !string.IsNullOrEmpty(Properties.Settings.Default.OrderDataWindowPlacement))
            {
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "Getting property \"OrderDataWindowPlacement\"...");
                dorrono.Base.WindowPlacement.SetPlacement(_orderDataView, Properties.Settings.Default.OrderDataWindowPlacement);
            }
        }

        /// <summary>
        /// Same restore rule for the favourite principle window.
        /// </summary>
        private void FavoriteWindowSourceInitialized(ElementManagerControl.Services.Message.IFavoriteWindowSourceInitializedMessage message)
        {
            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "Commands: FavoriteWindowSourceInitialized(IFavoriteWindowSourceInitializedMessage)");

            if ((_favPrincipleView != null) && !string.IsNullOrEmpty(Properties.Settings.Default.FavoriteWindowPlacement))
            {
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)3, dorrono.Base.SeverityE.Info, "Getting property \"FavoriteWindowPlacement\"...");
                dorrono.Base.WindowPlacement.SetPlacement(_favPrincipleView, Properties.Settings.Default.FavoriteWindowPlacement);
            }
        }

        /// <summary>
        /// Detaches the BOM receiver and stores the placement, which _showBomReport saves after the
        /// dialog.
        /// </summary>
        private void _reportView_Closing(object sender, CancelEventArgs e)
        {
            dorrono.MVVMHelper.IMessageBroker messageBroker = null;
            if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
            {
                messageBroker.RemoveReceiver<AutoCADInterface.Services.Message.IBomReportWindowSourceInitializedMessage>(BomReportWindowSourceInitialized);
            }

            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Setting property \"BomReportWindowPlacement\"...");
            Properties.Settings.Default.BomReportWindowPlacement = dorrono.Base.WindowPlacement.GetPlacement(_reportView);
        }

        /// <summary>
        /// Same restore rule for the BOM report window.
        /// </summary>
        private void BomReportWindowSourceInitialized(AutoCADInterface.Services.Message.IBomReportWindowSourceInitializedMessage message)
        {
            dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Commands: BomReportWindowSourceInitialized(IBomReportWindowSourceInitializedMessage)");

            if ((_reportView != null) && !string.IsNullOrEmpty(Properties.Settings.Default.BomReportWindowPlacement))
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, "Getting property \"BomReportWindowPlacement\"...");
                dorrono.Base.WindowPlacement.SetPlacement(_reportView, Properties.Settings.Default.BomReportWindowPlacement);
            }
        }

        /// <summary>
        /// Detaches the CAM receiver and stores the placement, which ShowBomReportEx saves after
        /// the dialog.
        /// </summary>
        private void CamReportView_Closing(object sender, CancelEventArgs e)
        {
            dorrono.MVVMHelper.IMessageBroker messageBroker = null;
            if (dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IMessageBroker>(out messageBroker))
            {
                messageBroker.RemoveReceiver<WpfFramework.Services.Message.ICamReportWindowSourceInitializedMessage>(CamReportWindowSourceInitialized);
            }

            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)8, dorrono.Base.SeverityE.Info, "Setting property \"CamReportWindowPlacement\"...");
            Properties.Settings.Default.CamReportWindowPlacement = dorrono.Base.WindowPlacement.GetPlacement(_camReportView);
        }

        /// <summary>
        /// Same restore rule for the CAM report window.
        /// </summary>
        private void CamReportWindowSourceInitialized(WpfFramework.Services.Message.ICamReportWindowSourceInitializedMessage message)
        {
            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)8, dorrono.Base.SeverityE.Info, "Commands: CamReportWindowSourceInitialized(ICamReportWindowSourceInitializedMessage)");

            if ((_camReportView != null) && !string.IsNullOrEmpty(Properties.Settings.Default.CamReportWindowPlacement))
            {
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)8, dorrono.Base.SeverityE.Info, "Getting property \"CamReportWindowPlacement\"...");
                dorrono.Base.WindowPlacement.SetPlacement(_camReportView, Properties.Settings.Default.CamReportWindowPlacement);
            }
        }

        /// <summary>
        /// Dispatches a numbered tool. Number 100 needs no service scope. It sends a message
        /// carrying the activeDocPtr parameter through a registered broker and does nothing when no
        /// broker exists; its parameters are not cleared. Every other number runs in
        /// DorronoToolWithEmptyServiceDomain.
        /// </summary>
        public void DorronoTool(int toolNum)
        {
            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)11, (dorrono.Base.SeverityE)2, string.Format("Commands.DorronoTool({0}): START", toolNum));

            // Tool 100 works in the caller's current scope, so it can reach an already registered
            // broker and web view.
            if (toolNum == 100)
            {
                if (dorrono.MVVMHelper.ServiceLocator.Has<dorrono.MVVMHelper.IMessageBroker>())
                {
                    // activeDocPtr falls back to an empty string when it was not set through
                    // DorronoToolParameterString.
                    string activeDocPtr = new WPFFramework.DorronoToolParameters(dorronoToolParameters).GetParameterString("activeDocPtr", string.Empty);
                    dorrono.MVVMHelper.ServiceLocator.Resolve<dorrono.MVVMHelper.IMessageBroker>().Receive<WPFFramework.CefControls.Messages.ICefViewExecuteJavaScriptMessage>(new WPFFramework.CefControls.Messages.CefViewSetActiveDocumentMessage(activeDocPtr));
                }
            }
            else
            {
                DorronoToolWithEmptyServiceDomain(toolNum);
            }

            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)11, (dorrono.Base.SeverityE)2, string.Format("Commands.DorronoTool({0}): END", toolNum));
        }

        /// <summary>
        /// Runs one tool in a fresh service scope. It loads resources, clears old results and makes
        /// sure a settings store over the user settings and a web-view factory exist. It then calls
        /// the tool's controller with the shared parameter and result dictionaries. Unknown numbers
        /// do nothing beyond clearing results and parameters. Results stay readable after return;
        /// parameters are cleared.
        /// </summary>
        private void DorronoToolWithEmptyServiceDomain(int toolNum)
        {
            // PushServices/PopServices bracket the whole tool run, including its dialogs.
            using (dorrono.Base.InFktWithObject<bool> inFkt = new dorrono.Base.InFktWithObject<bool>(PushServices, PopServices))
            {
                if (inFkt.Object)
                {
                    dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)11, dorrono.Base.SeverityE.Info, "ServiceLocator has services -> ServiceLocator.PushServices()");
                }

                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)11, (dorrono.Base.SeverityE)2, string.Format("Commands.DorronoToolWithEmptyServiceDomain({0}): START", toolNum));

                loadResources();
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)11, (dorrono.Base.SeverityE)2, string.Format("Commands.DorronoToolWithEmptyServiceDomain({0}): loadResources() done", toolNum));

                // Results are cleared before the switch, so a tool that writes nothing leaves the
                // result dictionary empty.
                dorronoToolResults.Clear();
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)11, (dorrono.Base.SeverityE)2, string.Format("Commands.DorronoToolWithEmptyServiceDomain({0}): dorronoToolResults.Clear() done", toolNum));

                // Both services are added inside the scope opened above, only when absent there.
                if (!dorrono.MVVMHelper.ServiceLocator.Has<dorrono.Settings.Constraints.ISettingsStore>())
                {
                    dorrono.MVVMHelper.ServiceLocator.Add<dorrono.Settings.Constraints.ISettingsStore>(new dorrono.Settings.SettingsStore(Properties.Settings.Default));
                }
                if (!dorrono.MVVMHelper.ServiceLocator.Has<WPFFramework.CefControls.Services.ICefViewFactory>())
                {
                    dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.CefControls.Services.ICefViewFactory>(new WPFFramework.CefControls.Services.CefViewFactory());
                }

                // Several tools get an ElementManagerCaller wrapping this instance, which gives
                // them a way back into this object. ConnectionScan and JsonPreview also receive
                // their stored placement and the user settings object.
                switch (toolNum)
                {
                    // -950 ends the document manager, while 950 updates it with the current
                    // parameters and results.
                    case -950:
                        WPFFramework.DocumentManagerController.Instance.End();
                        break;
                    case 700:
                        WPFFramework.Dialogs.PXM.PxmStartDialogController.ShowDialog(dorronoToolParameters, dorronoToolResults);
                        break;
                    case 940:
                        WPFFramework.Dialogs.AngoloLayoutFormula.AngoloLayoutFormulaController.ShowDialog(dorronoToolParameters, dorronoToolResults, new ElementManagerCaller(this));
                        break;
                    case 941:
                        WPFFramework.Dialogs.AngoloDwgCutout.AngoloDwgCutoutController.ShowDialog(dorronoToolParameters, dorronoToolResults, new ElementManagerCaller(this));
                        break;
                    case 950:
                        WPFFramework.DocumentManagerController.Update(dorronoToolParameters, dorronoToolResults);
                        break;
                    case 964:
                        WPFFramework.Dialogs.ConnectionScan.ConnectionScanController.ShowDialog(dorronoToolParameters, dorronoToolResults, Properties.Settings.Default.ConnectionScanDialogPlacement, Properties.Settings.Default, new ElementManagerCaller(this));
                        break;
                    case 972:
                        WPFFramework.Dialogs.JsonPreview.JsonPreviewController.ShowDialog(dorronoToolParameters, dorronoToolResults, Properties.Settings.Default.JsonPreviewDialogPlacement, Properties.Settings.Default);
                        break;
                    case 3233:
                        WPFFramework.Dialogs.Dorrono360.Dorrono360Controller.ShowDialog(dorronoToolParameters, dorronoToolResults);
                        break;
                    case 10001:
                        ElementManagerControl.Dialogs.Variable.VariableController.ShowDialog(dorronoToolParameters, dorronoToolResults, new ElementManagerCaller(this));
                        break;
                    case 10002:
                        dorrono.LicenseManager.LicenseManagerController.InitAndStartup(dorronoToolParameters, dorronoToolResults);
                        break;
                    case 10010:
                        WPFFramework.Dialogs.ArticleXmlGen.ArticleXmlGenController.StartArticleXmlGen(dorronoToolParameters, dorronoToolResults, new ElementManagerCaller(this));
                        break;
                }

                // Cleared after the tool so the next call starts without old inputs. An exception
                // from a tool skips this line, but the using block still pops the scope.
                dorronoToolParameters.Clear();
                dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)11, (dorrono.Base.SeverityE)2, string.Format("Commands.DorronoToolWithEmptyServiceDomain({0}): END ", toolNum));
            }
        }

        /// <summary>
        /// The typed setters give COM callers fixed signatures; all of them store through
        /// DorronoToolParameterObject.
        /// </summary>
        public void DorronoToolParameterInt(string name, int parameter)
        {
            DorronoToolParameterObject(name, parameter);
        }

        public void DorronoToolParameterString(string name, string parameter)
        {
            DorronoToolParameterObject(name, parameter);
        }

        public void DorronoToolParameterDouble(string name, double parameter)
        {
            DorronoToolParameterObject(name, parameter);
        }

        /// <summary>
        /// Replaces an existing value, so setting the same name twice keeps the last value and its
        /// type.
        /// </summary>
        private void DorronoToolParameterObject(string name, object parameter)
        {
            if (dorronoToolParameters.ContainsKey(name))
            {
                dorronoToolParameters.Remove(name);
            }
            dorronoToolParameters.Add(name, parameter);
        }

        /// <summary>
        /// Results are returned only when stored with exactly this type. For example, a long 5
        /// stored for an int request yields 0.
        /// </summary>
        public int DorronoToolResultInt(string name)
        {
            return (int)GetParameterObject(dorronoToolResults, name, typeof(int), 0);
        }

        public string DorronoToolResultString(string name)
        {
            return (string)GetParameterObject(dorronoToolResults, name, typeof(string), "");
        }

        public double DorronoToolResultDouble(string name)
        {
            return (double)GetParameterObject(dorronoToolResults, name, typeof(double), 0d);
        }

        /// <summary>
        /// Returns the stored value when it exists, is non-null and its runtime type equals the
        /// requested type exactly; otherwise defaultValue. No conversion is attempted.
        /// </summary>
        private object GetParameterObject(Dictionary<string, object> dic, string name, Type type, object defaultValue)
        {
            object retVal = null;

            if (dic.ContainsKey(name))
            {
                retVal = dic[name];
                // Type.Equals compares exact runtime types, so derived types are not accepted
                // either.
                if (retVal != null && !retVal.GetType().Equals(type))
                {
                    retVal = null;
                }
            }

            if (retVal == null)
            {
                retVal = defaultValue;
            }

            return retVal;
        }

        /// <summary>
        /// Records the chosen item in the shared selection record for GetLastSelectedItem, then
        /// sets DialogResult to true, so ShowDialog returns true. A null info closes with OK but
        /// keeps the previous selection.
        /// </summary>
        private void viewModel_OnCloseWindowOk(ElementManagerControl.Model.CallbackItemInfo callbackItemInfo)
        {
            if (callbackItemInfo != null)
            {
                ItemName = callbackItemInfo.Name;
                ItemType = callbackItemInfo.FolderType;
            }

            _view.DialogResult = true;
            _view.Close();
        }

        /// <summary>
        /// Sets DialogResult to false, so ShowDialog returns false and the selection record is left
        /// as it was.
        /// </summary>
        private void viewModel_OnCloseWindowCancel()
        {
            _view.DialogResult = false;
            _view.Close();
        }

        /// <summary>
        /// Central settings refresh used by nearly every entry point. It resolves, or creates and
        /// registers, the settings object, resets AUTO_ACTIVATE and TOPMOST to false and writes the
        /// preparation flag. When a host interface exists, it copies database, locale, path,
        /// logging, GUI, article-info and other values from host environment and ini settings.
        /// Finally every parameter-dictionary entry overrides a setting with the same key.
        /// </summary>
        private dorrono.MVVMHelper.IApplicationSettings ReadApplicationSettingsFromIni()
        {
            dorrono.MVVMHelper.IApplicationSettings applicationSettings;

            if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<dorrono.MVVMHelper.IApplicationSettings>(out applicationSettings))
            {
                applicationSettings = new WPFFramework.HelperClassen.dorronoApplicationSettings();
                dorrono.MVVMHelper.ServiceLocator.Add<dorrono.MVVMHelper.IApplicationSettings>(applicationSettings);
            }

            // These three are written on every call, so a value set by an earlier run does not
            // carry over.
            applicationSettings.SetSetting("AUTO_ACTIVATE", false);
            applicationSettings.SetSetting("TOPMOST", false);
            applicationSettings.SetSetting("INFKT_INITIALIZEELEMENTMANAGEREX", _inFkt_InitializeElementManagerEx);

            // The host interface is resolved after the settings are registered, and everything
            // below depends on it.
            WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
            if (dorronoInterface != null)
            {
                WPFFramework.HelperClassen.IDevLevel devLevel = GetDevLevel();
                WPFFramework.HelperClassen.IGuiLevel guiLevel = GetGuiLevel();
                WPFFramework.HelperClassen.IGuiStyle guiStyle = GetGuiStyle();

                // Environment reads here accept any non-negative result, while the ini reads
                // further down require a positive one. A zero result from an environment read
                // therefore still stores whatever value came back.
                string strValue;

                // DB_SERVER
                if (dorronoInterface.GetDorronoEnvSetting("IMOSDB_SERVER", out strValue) >= 0)
                {
                    applicationSettings.SetSetting("DB_SERVER", strValue);
                }
                // DB_DATABASE
                if (dorronoInterface.GetDorronoEnvSetting("IMOSDB_DATABASE", out strValue) >= 0)
                {
                    applicationSettings.SetSetting("DB_DATABASE", strValue);
                }
                // DB_USER
                if (dorronoInterface.GetDorronoEnvSetting("IMOSDB_USER", out strValue) >= 0)
                {
                    applicationSettings.SetSetting("DB_USER", strValue);
                }
                // DB_PASSWD
                if (dorronoInterface.GetDorronoEnvSetting("IMOSDB_PASSWD", out strValue) >= 0)
                {
                    applicationSettings.SetSetting("DB_PASSWD", strValue);
                }
                // DB_LOGINMODE
                if (dorronoInterface.GetDorronoEnvSetting("IMOSDB_LOGINMODE", out strValue) >= 0)
                {
                    applicationSettings.SetSetting("DB_LOGINMODE", strValue);
                }

                // AUFTRAGSNUMMER
                if (dorronoInterface.GetGlobalDocAuftragsnummer(out strValue))
                {
                    // AUFTRAGSNUMMER is set only when the host reports the document's number.
                    applicationSettings.SetSetting("AUFTRAGSNUMMER", strValue);
                }

                // Dimensions
                string dorronoDimDatei;
                if (dorronoInterface.GetDorronoEnvSetting("DIM_DATEI", out dorronoDimDatei) > 0)
                {
                    applicationSettings.SetSetting("IMOSPATH_DIM_DATEI", dorronoDimDatei);
                }

                // MSG_FILE
                if (dorronoInterface.GetDorronoEnvSetting("MSG", out strValue) >= 0)
                {
                    // MSG_FILE follows the same non-negative acceptance rule as the database
                    // values.
                    applicationSettings.SetSetting("MSG_FILE", strValue);
                }

                // VAR_MINIMIZE_VISIBLE_DATA
                string varMinimizeVisibleData = string.Empty;
                if (dorronoInterface.GetDorronoEnvSetting("VAR_MINIMIZE_VISIBLE_DATA", out varMinimizeVisibleData) >= 0)
                {
                    applicationSettings.SetSetting("VAR_MINIMIZE_VISIBLE_DATA", varMinimizeVisibleData);
                }

                // CALCTIMEMODE
                string iniValue_CALCTIMEMODE;
                // CALCTIMEMODE is read with "0" as default argument and stored only on a positive
                // result.
                if (dorronoInterface.GetDorronoIniSetting("ORDERMANAGER", "CALCTIMEMODE", "0", out iniValue_CALCTIMEMODE) > 0)
                {
                    applicationSettings.SetSetting("CALCTIMEMODE", iniValue_CALCTIMEMODE);
                }

                // Stored under the key PXMENABLED, without the underscore of the environment name.
                if (dorronoInterface.GetDorronoEnvSetting("PXM_ENABLED", out strValue) >= 0)
                {
                    applicationSettings.SetSetting("PXMENABLED", strValue);
                }


                string strValue_ENABLE_FAVORITES;

                // ENABLE_FAVORITES
                if (dorronoInterface.GetDorronoEnvSetting("ENABLE_FAVORITES", out strValue_ENABLE_FAVORITES) >= 0)
                {
                    int intValue;
                    // Only a numeric value changes ENABLE_FAVORITES; for example "2" gives true
                    // and "0" false. Non-numeric text leaves the earlier setting.
                    if (int.TryParse(strValue_ENABLE_FAVORITES, out intValue))
                    {
                        applicationSettings.SetSetting("ENABLE_FAVORITES", intValue > 0);
                    }
                }

                string strResultLanguage = null;
                string strResultLanguage2 = null;
                WPFFramework.Services.Unit unitResult = default(WPFFramework.Services.Unit);
                bool bResultShowMSGNumbers = false;

                // Language, second language, unit and message-number flag are stored only when the
                // host reports success. UNIT is stored as the Unit value here, and InitForReport
                // may replace it with a string.
                if (dorronoInterface.GetLocaleSettings(ref strResultLanguage, ref strResultLanguage2, ref unitResult, ref bResultShowMSGNumbers))
                {
                    // LANGUAGE
                    applicationSettings.SetSetting("LANGUAGE", strResultLanguage);
                    // LANGUAGE2
                    applicationSettings.SetSetting("LANGUAGE2", strResultLanguage2);
                    // UNIT
                    applicationSettings.SetSetting("UNIT", unitResult);
                    // SHOW_MSG_NUMBERS
                    applicationSettings.SetSetting("SHOW_MSG_NUMBERS", bResultShowMSGNumbers);
                }

                // TEMP_PATH
                string dorronoPathTemp = string.Empty;
                // The raw TEMP value is stored unformatted. InitForReport and InitForIfurn replace
                // these settings with a formatted value that ends in a backslash.
                if (dorronoInterface.GetDorronoEnvSetting("TEMP", out dorronoPathTemp) >= 0)
                {
                    applicationSettings.SetSetting("IMOSPATH_TEMP", dorronoPathTemp);
                    applicationSettings.SetSetting("PATH_REPORTOUTPUT", dorronoPathTemp);
                    applicationSettings.SetSetting("RDL_SAVEPATH", dorronoPathTemp);
                }
                
                // dorronoInterface-Pfade
                // IMOSPATH_DORRONO
                string dorronoPathDorrono = string.Empty;
                // The host directory is stored raw. The FormatPath field is set only by
                // InitForReport, InitForIfurn, CalculateOrder and SaveCmsIncident.
                if (dorronoInterface.GetDorronoEnvSetting("DORRONO", out dorronoPathDorrono) >= 0)
                {
                    applicationSettings.SetSetting("IMOSPATH_DORRONO", dorronoPathDorrono);
                }
                // CONFIGPATH
                string cfgPath = string.Empty;
                if (dorronoInterface.GetDorronoEnvSetting("CONFIG", out cfgPath) >= 0)
                {
                    applicationSettings.SetSetting("CONFIGPATH", cfgPath);
                }
                // ILLEGAL_CHARACTERS
                string strValue_ILLEGAL_CHARACTERS = string.Empty;
                // The same illegal-character set applies to general names and to order names.
                if (dorronoInterface.GetDorronoEnvSetting("ILLEGAL_CHARACTERS", out strValue_ILLEGAL_CHARACTERS) >= 0)
                {
                    applicationSettings.SetSetting("ILLEGAL_CHARACTERS", strValue_ILLEGAL_CHARACTERS);
                    applicationSettings.SetSetting("ILLEGAL_ORDER_CHARACTERS", strValue_ILLEGAL_CHARACTERS);
                }
                // LOG_FROM_SEVERITY
                string strValue_LOG_FROM_SEVERITY = string.Empty;
                // Logging options are copied under the same keys; the last two are passed with
                // isSaved false.
                if (dorronoInterface.GetDorronoEnvSetting("LOG_FROM_SEVERITY", out strValue_LOG_FROM_SEVERITY) >= 0)
                {
                    applicationSettings.SetSetting("LOG_FROM_SEVERITY", strValue_LOG_FROM_SEVERITY);
                }
                // START_LOGGING
                string strValue_START_LOGGING = string.Empty;
                if (dorronoInterface.GetDorronoEnvSetting("START_LOGGING", out strValue_START_LOGGING) >= 0)
                {
                    applicationSettings.SetSetting("START_LOGGING", strValue_START_LOGGING);
                }
                string strValue_LOG_ERROR2MESSAGEBOX = string.Empty;
                if (dorronoInterface.GetDorronoEnvSetting("LOG_ERROR2MESSAGEBOX", out strValue_LOG_ERROR2MESSAGEBOX) >= 0)
                {
                    applicationSettings.SetSetting("LOG_ERROR2MESSAGEBOX", strValue_LOG_ERROR2MESSAGEBOX, isSaved: false);
                }
                string strValue_LOG_OUTPUT_DATETIME = string.Empty;
                if (dorronoInterface.GetDorronoEnvSetting("LOG_OUTPUT_DATETIME", out strValue_LOG_OUTPUT_DATETIME) >= 0)
                {
                    applicationSettings.SetSetting("LOG_OUTPUT_DATETIME", strValue_LOG_OUTPUT_DATETIME, isSaved: false);
                }

                string strValue_PRICE_PRECISION = string.Empty;
                if (dorronoInterface.GetDorronoEnvSetting("PRICE_PRECISION", out strValue_PRICE_PRECISION) >= 0)
                {
                    applicationSettings.SetSetting("PRICE_PRECISION", strValue_PRICE_PRECISION, isSaved: false);
                }

                string strValue_PICTUREDIR = string.Empty;
                if (dorronoInterface.GetDorronoEnvSetting("PICTUREDIR", out strValue_PICTUREDIR) >= 0)
                {
                    applicationSettings.SetSetting("PICTUREDIR", strValue_PICTUREDIR, isSaved: false);
                }
                string dorronoPathXmlDir = string.Empty;
                if (dorronoInterface.GetDorronoEnvSetting("XML_DIR", out dorronoPathXmlDir) >= 0)
                {
                    applicationSettings.SetSetting("VARTEXT_XMLPATH", dorronoPathXmlDir, isSaved: false);
                }

                string strValue_VRMLTEXTURURL = string.Empty;
                if (dorronoInterface.GetDorronoEnvSetting("VRMLTEXTURURL", out strValue_VRMLTEXTURURL) >= 0)
                {
                    applicationSettings.SetSetting("IMOSPATH_VRMLTEXTURURL", strValue_VRMLTEXTURURL, isSaved: false);
                }
                string iniValue_CONNECTOR_PATH = string.Empty;
                // CONNECTOR_PATH is formatted with the FormatPath fields as they stand at this
                // point, before SYS is read below.
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "CONNECTOR_PATH", "", out iniValue_CONNECTOR_PATH) > 0)
                {
                    applicationSettings.SetSetting("IMOSPATH_CONNECTOR", FormatPath(iniValue_CONNECTOR_PATH, true), isSaved: false);
                }

                // SYS
                string dorronoPathSys = string.Empty;
                // SYS needs a positive result. It is stored formatted, while ICT_SAVEPATH is built
                // from the raw value. For example, c:\sys gives IMOSPATH_SYS C:\SYS\ and
                // ICT_SAVEPATH c:\sys\ICT.
                if (dorronoInterface.GetDorronoEnvSetting("SYS", out dorronoPathSys) > 0)
                {
                    applicationSettings.SetSetting("IMOSPATH_SYS", FormatPath(dorronoPathSys, true), isSaved: false);
                    string dorronoIctPathSys = System.IO.Path.Combine(dorronoPathSys, "ICT");
                    applicationSettings.SetSetting("ICT_SAVEPATH", dorronoIctPathSys);
                }

                // ARTIKELINFO1-19
                string iniValue_ARTIKELINFONAME = string.Empty;
                // Nineteen numbered article-info names are copied one by one under identical keys;
                // a key absent from the ini leaves the earlier value.
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_1", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_1", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_2", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_2", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_3", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_3", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_4", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_4", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_5", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_5", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_6", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_6", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_7", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_7", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_8", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_8", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_9", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_9", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_10", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_10", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_11", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_11", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_12", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_12", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_13", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_13", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_14", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_14", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_15", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_15", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_16", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_16", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_17", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_17", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_18", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_18", iniValue_ARTIKELINFONAME);
                }
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "ARTIKELINFONAME_19", "", out iniValue_ARTIKELINFONAME) > 0)
                {
                    applicationSettings.SetSetting("ARTIKELINFONAME_19", iniValue_ARTIKELINFONAME);
                }

                string strValue_SQL_CONNECTION_COMPATIBLE = string.Empty;
                // SQL_COMPATIBLEMODE is stored as an int, and only when the text parses.
                if (dorronoInterface.GetDorronoEnvSetting("SQL_CONNECTION_COMPATIBLE", out strValue_SQL_CONNECTION_COMPATIBLE) >= 0)
                {
                    int intValue;
                    if (int.TryParse(strValue_SQL_CONNECTION_COMPATIBLE, out intValue))
                    {
                        applicationSettings.SetSetting("SQL_COMPATIBLEMODE", intValue);
                    }
                }

                string iniValue_DELETE_ORDER_CAMDATA = string.Empty;
                // Stored only when the ini has a value.
                if (dorronoInterface.GetDorronoIniSetting("ORDERMANAGER", "DELETE_ORDER_CAMDATA", "", out iniValue_DELETE_ORDER_CAMDATA) > 0)
                {
                    applicationSettings.SetSetting("DELETE_ORDER_CAMDATA", iniValue_DELETE_ORDER_CAMDATA);
                }

                string iniValue_ENABLE_PRICE_WEBREQUEST = string.Empty;
                // ENABLE_PRICE_WEBREQUEST defaults to "0", so it is present after each call that
                // has a host interface.
                if (dorronoInterface.GetDorronoIniSetting("ORDERMANAGER", "ENABLE_PRICE_WEBREQUEST", "", out iniValue_ENABLE_PRICE_WEBREQUEST) > 0)
                {
                    applicationSettings.SetSetting("ENABLE_PRICE_WEBREQUEST", iniValue_ENABLE_PRICE_WEBREQUEST);
                }
                else
                {
                    applicationSettings.SetSetting("ENABLE_PRICE_WEBREQUEST", "0");
                }

                // PROJECT_PATH (get project directory)
                string iniValue_PROJECT_PATH = string.Empty;
                // The project path is formatted as a directory and stored with isSaved false, as
                // InitForIfurn does.
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "PROJECT_PATH", "", out iniValue_PROJECT_PATH) > 0)
                {
                    iniValue_PROJECT_PATH = FormatPath(iniValue_PROJECT_PATH, true);
                    applicationSettings.SetSetting("PATH_IMORDER", iniValue_PROJECT_PATH, isSaved: false);
                }

                // DELETED_ORDERS Path
                string iniValue_DELETED_ORDERS = string.Empty;
                if (dorronoInterface.GetDorronoIniSetting("DORRONO-SETTINGS", "DELETED_ORDERS", "", out iniValue_DELETED_ORDERS) > 0)
                {
                    iniValue_DELETED_ORDERS = FormatPath(iniValue_DELETED_ORDERS, true);
                    applicationSettings.SetSetting("DELETED_ORDERS", iniValue_DELETED_ORDERS, isSaved: false);
                }

                // License manager base services are initialized after the host values above have
                // been stored.
                dorrono.LicenseManager.LicenseManagerController.InitBaseServices();

                // GUI_SCALE and GUI_THEME are always written as ints, with defaults 1 and 0, which
                // is what loadResources unboxes.
                int scaleStyle = 1;
                int themeStyle = 0;
                string scaleStyleTmpValue;
                // Blank or non-numeric text keeps the default.
                if ((dorronoInterface.GetDorronoEnvSetting("GUI_SCALE", out scaleStyleTmpValue) >= 0) && !string.IsNullOrEmpty(scaleStyleTmpValue))
                {
                    int intValue;
                    if (int.TryParse(scaleStyleTmpValue, out intValue))
                    {
                        scaleStyle = intValue;
                    }
                }
                applicationSettings.SetSetting("GUI_SCALE", scaleStyle);

                string themeStyleTmpValue;
                if ((dorronoInterface.GetDorronoEnvSetting("GUI_THEME", out themeStyleTmpValue) >= 0) && !string.IsNullOrEmpty(themeStyleTmpValue))
                {
                    int intValue;
                    if (int.TryParse(themeStyleTmpValue, out intValue))
                    {
                        themeStyle = intValue;
                    }
                }
                applicationSettings.SetSetting("GUI_THEME", themeStyle);
                #region IFURN_ROOTHTTP

                string iniValue_IFURN_ROOTHTTP = string.Empty;
                if (dorronoInterface.GetDorronoIniSetting("iFURN", "RootHTTPOverride", "", out iniValue_IFURN_ROOTHTTP) > 0)
                {
                    // convert "http://" to "https://"
                    if (iniValue_IFURN_ROOTHTTP.IndexOf("http:", StringComparison.CurrentCultureIgnoreCase) > -1)
                    {
                        iniValue_IFURN_ROOTHTTP = System.Text.RegularExpressions.Regex.Replace(iniValue_IFURN_ROOTHTTP, "http:", "https:", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    }

                    applicationSettings.SetSetting("IFURN_ROOTHTTP", iniValue_IFURN_ROOTHTTP, isSaved: false);
                }

                #endregion
                #region IFURN_PID

                string iniValue_IFURN_PID = string.Empty;
                if (dorronoInterface.GetDorronoIniSetting("iFURN", "PID", "", out iniValue_IFURN_PID) > 0)
                {
                    applicationSettings.SetSetting("IFURN_PID", iniValue_IFURN_PID, isSaved: false);
                }

                #endregion
            }

            // Parameter-dictionary entries are applied last, so a host parameter overrides any
            // value read above for the same key. For example, SetParameterString("LANGUAGE", v)
            // replaces the locale's language with v on every refresh.
            if (_parameterDict != null)
            {
                foreach (var item in _parameterDict)
                {
                    applicationSettings.SetSetting(item.Key, item.Value, isSaved: false);
                }
            }

            return applicationSettings;
        }

        /// <summary>
        /// Joins the assembly info lines with newlines and returns their count. On an error it
        /// returns -1 with an empty string.
        /// </summary>
        public int GetAssemblyInfos(out string info)
        {
            int count = 0;

            try
            {
                Collection<string> assemblyInfoList = AssemblyExtensionmethods.GetAssemblyInfoList();

                info = string.Join("\n", assemblyInfoList);
                count = assemblyInfoList.Count;
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc);

                info = string.Empty;
                count = -1;
            }

            return count;
        }

        #region ICommands

        /// <summary>
        /// Forwards to the private setter, which swaps the host interface when the name really
        /// changes. Exceptions are only logged.
        /// </summary>
        public void SetCallingArxName(string arxName)
        {
            try
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, string.Format("Commands.SetCallingArxName({0})", arxName.ToStringWithQuotationMarks()));

                CallingArxName = arxName;
            }
            catch (Exception exc)
            {
                dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc, "Error in Commands.SetCallingArxName(string)");
            }
        }
        
        /// <summary>
        /// Creates and globally registers the command interface on first use, then sets its
        /// in-progress flag. SetACADCommandResult works on the same shared instance.
        /// </summary>
        public void SetACADCommandInProgressFlag()
        {
            dorronoLibrary.dorrono.Base.IMMFCommandInterface commandInterface = null;
            dorrono.MVVMHelper.ServiceLocator.TryResolve<dorronoLibrary.dorrono.Base.IMMFCommandInterface>(out commandInterface);
            if (commandInterface == null)
            {
                commandInterface = new dorronoLibrary.dorrono.Base.MMFCommandInterface();
                dorrono.MVVMHelper.ServiceLocator.AddGlobal<dorronoLibrary.dorrono.Base.IMMFCommandInterface>(commandInterface);
            }

            commandInterface.acadCommandInProgress = true;
            dorrono.Base.dorronoLogging.Log((dorrono.Base.CoderE)1, dorrono.Base.SeverityE.Info, "MMF Communication <Set: acadCommandInProgress = true>");
        }
        /// <summary>
        /// Stores the result text on the shared command interface, creating and registering it when
        /// none is registered.
        /// </summary>
        public void SetACADCommandResult(string result)
        {
            dorronoLibrary.dorrono.Base.IMMFCommandInterface commandInterface = null;
            dorrono.MVVMHelper.ServiceLocator.TryResolve<dorronoLibrary.dorrono.Base.IMMFCommandInterface>(out commandInterface);
            if (commandInterface == null)
            {
                commandInterface = new dorronoLibrary.dorrono.Base.MMFCommandInterface();
                dorrono.MVVMHelper.ServiceLocator.AddGlobal<dorronoLibrary.dorrono.Base.IMMFCommandInterface>(commandInterface);
            }
            commandInterface.acadCommandResult = result;
        }

        #endregion

        #region COM friendly cref's

        /// <summary>
        /// .NET-only convenience. It registers the host instance for the id, or for a new GUID when
        /// none is given, for the duration of the call. It stores the initial selection, shows the
        /// element manager and, on OK, returns the selected name and type through the ref
        /// parameters. Returns ShowElementManagerEx's result, or -1 when an exception occurs before
        /// it returns.
        /// </summary>
        [ComVisible(false)]
        public int CallElementManager(ref string itemName, ref FolderItemType itemType, System.Nullable<Guid> id = null)
        {
            int retVal = -1;

            // A caller-supplied id is used as it is; only null gets a new GUID.
            Guid globalId = id ?? Guid.NewGuid();
            // CreateInstanceInDorrono runs now and DestroyInstanceInDorrono on dispose with the
            // same id, so the host's modal state is reset even when the dialog throws.
            using (new dorrono.Base.InFktWithObject<Guid>(CreateInstanceInDorrono, DestroyInstanceInDorrono, globalId))
            {
                try
                {
                    string info_msg = string.Format("Commands.CallElementManager(ref string, ref FolderItemType, Guid? = null): SetItemToBeSelectedInitially({0}, {1})...", itemName.ToStringWithQuotationMarks(), itemType);
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, info_msg);
                    SetItemToBeSelectedInitially(itemName, (int)itemType);

                    info_msg = string.Format("Commands.CallElementManager(ref string, ref FolderItemType, Guid? = null): ShowElementManagerEx({0})...", globalId);
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, info_msg);
                    retVal = ShowElementManagerEx(globalId);
                    info_msg = string.Format("Commands.CallElementManager(ref string, ref FolderItemType, Guid? = null): ...ShowElementManagerEx({0}) == {1}", globalId, retVal);
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, info_msg);

                    if (retVal == 1)
                    {
                        // localItemType is an out target; its initial value only appears in the
                        // log before GetLastSelectedItem overwrites it.
                        int localItemType = (int)itemType;

                        info_msg = string.Format("Commands.CallElementManager(ref string, ref FolderItemType, Guid? = null): GetLastSelectedItem({0}, {1})...", itemName.ToStringWithQuotationMarks(), localItemType);
                        dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, info_msg);
                        // itemName is replaced here, with an empty string when no name was
                        // selected.
                        bool bItemFound = GetLastSelectedItem(out itemName, out localItemType);
                        info_msg = string.Format("Commands.CallElementManager(ref string, ref FolderItemType, Guid? = null): ...GetLastSelectedItem({0}, {1}) == {2}", itemName.ToStringWithQuotationMarks(), localItemType, bItemFound);
                        dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, info_msg);

                        // itemType changes only when a name was found and the returned number is a
                        // named FolderItemType.
                        if (bItemFound && Enum.IsDefined(typeof(FolderItemType), localItemType))
                        {
                            itemType = (FolderItemType)Enum.ToObject(typeof(FolderItemType), localItemType);
                        }
                    }
                }
                catch (Exception exc)
                {
                    dorrono.Base.dorronoLogging.Log(dorrono.Base.CoderE.ComInterface, exc, "Exception in Commands.CallElementManager(ref string, ref FolderItemType, Guid? = null)");
                }
            }

            return retVal;
        }

        /// <summary>
        /// Registers the instance id with the host and marks it modal, in that order. With no host
        /// interface in the locator, it logs at Info severity and does nothing.
        /// </summary>
        [ComVisible(false)]
        private static void CreateInstanceInDorrono(Guid id)
        {
            WPFFramework.Services.IimosAPIInterface dorronoInterface = null;
            if (dorrono.Base.dorronoLogging.CheckBool(dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.Services.IimosAPIInterface>(out dorronoInterface) && (dorronoInterface != null), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, @"Commands.EnsureInstanceExistsInDorrono(Guid): dorronoInterface == null (IimosAPIInterface not in ServiceLocator)"))
            {
                dorronoInterface.EnsureInstanceExistsInDorrono(id);
                dorronoInterface.SetInDoModal(id, bInDoModal: true);
            }
        }

        /// <summary>
        /// Reverses CreateInstanceInDorrono in the opposite order: it clears the modal flag first,
        /// then destroys the instance.
        /// </summary>
        [ComVisible(false)]
        private static void DestroyInstanceInDorrono(Guid id)
        {
            WPFFramework.Services.IimosAPIInterface dorronoInterface = null;
            if (dorrono.Base.dorronoLogging.CheckBool(dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.Services.IimosAPIInterface>(out dorronoInterface) && (dorronoInterface != null), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Info, @"Commands.DestroyInstanceInDorrono(Guid): dorronoInterface == null (IimosAPIInterface not in ServiceLocator)"))
            {
                dorronoInterface.SetInDoModal(id, bInDoModal: false);
                dorronoInterface.DestroyInstanceInDorrono(id);
            }
        }

        /// <summary>
        /// Returns the registered host interface. When none is registered and a calling module name
        /// is known, it creates the AutoCAD-backed one, registers it globally and loads two
        /// assemblies from the host bin directory into the current AppDomain. Returns null when
        /// neither applies. The start-logging level is refreshed on every call.
        /// </summary>
        [ComVisible(false)]
        private WPFFramework.Services.IimosAPIInterface GetDorronoAPIAutoCadInterface()
        {
            WPFFramework.Services.IimosAPIInterface dorronoInterface = null;

            // The module lookup and the assembly loads run only when no interface is registered
            // yet, so they happen once per registration.
            if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.Services.IimosAPIInterface>(out dorronoInterface))
            {
                string arxName = CallingArxName;
                if (!string.IsNullOrWhiteSpace(arxName))
                {
                    dorronoInterface = new WPFFramework.Services.dorronoAPIAutoCadInterface(arxName);
                    dorrono.MVVMHelper.ServiceLocator.AddGlobal<WPFFramework.Services.IimosAPIInterface>(dorronoInterface);
                }

                #region Load old assembly versions in INIT because AutoCAD can't handle conflicts after callback

                // GetAssemblyName reads only the identity from each file, and AppDomain.Load then
                // loads by that identity. A missing file throws and the exception reaches the
                // caller.
                if (dorronoInterface != null)
                {
                    // The bin directory comes from the interface just created.
                    string dorronoBinDir = dorronoInterface.GetDorronoBinDirectory();
                    System.AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(System.IO.Path.Combine(dorronoBinDir, "Ict.dll")));
                    System.AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(System.IO.Path.Combine(dorronoBinDir, "IctWpfControl.dll")));
                }

                #endregion //Load old assembly versions in INIT because AutoCAD can't handle conflicts after callback
            }

            UpdateStartLogging(dorronoInterface);

            return dorronoInterface;
        }

        /// <summary>
        /// Sets the global start-logging level from the START_LOGGING environment value when it
        /// parses as int. A null interface, a negative result or non-numeric text leave it
        /// unchanged, and any exception is swallowed.
        /// </summary>
        [ComVisible(false)]
        private static void UpdateStartLogging(WPFFramework.Services.IimosAPIInterface dorronoInterface)
        {
            try
            {
                string strValue;
                int intValue;
                if (((dorronoInterface != null) && (dorronoInterface.GetDorronoEnvSetting("START_LOGGING", out strValue) >= 0)) && int.TryParse(strValue, out intValue))
                {
                    dorrono.Base.dorronoLogging.StartLogging = intValue;
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the registered dev level, or creates and registers one from DEV_LEVEL parsed as
        /// an invariant-culture float. Parse failures are logged and leave null, so callers get
        /// null in that case.
        /// </summary>
        [ComVisible(false)]
        private WPFFramework.HelperClassen.IDevLevel GetDevLevel()
        {
            WPFFramework.HelperClassen.IDevLevel devLevel;

            if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.HelperClassen.IDevLevel>(out devLevel))
            {
                WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
                string value;
                float fltValue;
                // The three conditions are evaluated left to right; a null interface stops before
                // the environment read.
                if (dorrono.Base.dorronoLogging.CheckBool((dorronoInterface != null), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Error, "Commands.GetDevLevel(): dorronoInterface == null") &&
                    (dorronoInterface.GetDorronoEnvSetting("DEV_LEVEL", out value) >= 0) &&
                    dorrono.Base.dorronoLogging.CheckBool(float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out fltValue), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Error, string.Format("Commands.GetDevLevel(): Can't convert/parse {0} into float", value.ToStringWithQuotationMarks())))
                {
                    devLevel = new WPFFramework.HelperClassen.DevLevel(fltValue);
                    dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.HelperClassen.IDevLevel>(devLevel);
                }
            }

            return devLevel;
        }

        /// <summary>
        /// Same pattern as GetDevLevel for GUI_LEVEL with an integer parse; for example "3" is
        /// registered and "x" logs an error and returns null.
        /// </summary>
        [ComVisible(false)]
        private WPFFramework.HelperClassen.IGuiLevel GetGuiLevel()
        {
            WPFFramework.HelperClassen.IGuiLevel guiLevel;

            if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.HelperClassen.IGuiLevel>(out guiLevel))
            {
                WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
                string value;
                int numValue;
                if (dorrono.Base.dorronoLogging.CheckBool((dorronoInterface != null), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Error, "Commands.GetGuiLevel(): dorronoInterface == null") &&
                    (dorronoInterface.GetDorronoEnvSetting("GUI_LEVEL", out value) >= 0) &&
                    dorrono.Base.dorronoLogging.CheckBool(int.TryParse(value, out numValue), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Error, string.Format("Commands.GetGuiLevel(): Can't convert/parse {0} into int", value.ToStringWithQuotationMarks())))
                {
                    guiLevel = new WPFFramework.HelperClassen.GuiLevel(numValue);
                    dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.HelperClassen.IGuiLevel>(guiLevel);
                }
            }

            return guiLevel;
        }

        /// <summary>
        /// Returns the registered GUI style, or creates one from GUI_STYLE whenever the environment
        /// read returns zero or more, even for empty text.
        /// </summary>
        [ComVisible(false)]
        private WPFFramework.HelperClassen.IGuiStyle GetGuiStyle()
        {
            WPFFramework.HelperClassen.IGuiStyle guiStyle;

            if (!dorrono.MVVMHelper.ServiceLocator.TryResolve<WPFFramework.HelperClassen.IGuiStyle>(out guiStyle))
            {
                WPFFramework.Services.IimosAPIInterface dorronoInterface = GetDorronoAPIAutoCadInterface();
                string value;
                // Unlike the level getters, there is no parse step, so any returned text becomes a
                // style.
                if (dorrono.Base.dorronoLogging.CheckBool((dorronoInterface != null), dorrono.Base.CoderE.ComInterface, dorrono.Base.SeverityE.Error, "Commands.GetGuiStyle(): dorronoInterface == null") &&
                    (dorronoInterface.GetDorronoEnvSetting("GUI_STYLE", out value) >= 0))
                {
                    guiStyle = new WPFFramework.HelperClassen.GuiStyle(value);
                    dorrono.MVVMHelper.ServiceLocator.Add<WPFFramework.HelperClassen.IGuiStyle>(guiStyle);
                }
            }

            return guiStyle;
        }
        #endregion

        #endregion

        /// <summary>
        /// Builds an IFC file from the tree description in treeJS and saves it under fileName.
        /// Always returns 1, so failures surface only as exceptions.
        /// </summary>
        public int ExportIFC(string treeJS, string fileName, string connPath)
        {
            IFCInterface.IFCInterfaceClass ifc = new IFCInterface.IFCInterfaceClass();
            ifc.CreateIFCandSave(treeJS, fileName, connPath);
            return 1;
        }

        /// <summary>
        /// Same as the other overload, with the translation and rotation values copied onto Move3D
        /// and Rotation3D before the export.
        /// </summary>
        public int ExportIFC(string treeJS, string fileName, string connPath, double moveX, double moveY, double moveZ, double angleX, double angleY, double angleZ)
        {
            IFCInterface.IFCInterfaceClass ifc = new IFCInterface.IFCInterfaceClass();
            ifc.Move3D.X = moveX;
            ifc.Move3D.Y = moveY;
            ifc.Move3D.Z = moveZ;

            ifc.Rotation3D.X = angleX;
            ifc.Rotation3D.Y = angleY;
            ifc.Rotation3D.Z = angleZ;
            ifc.CreateIFCandSave(treeJS, fileName, connPath);
            return 1;
        }
    }
}
