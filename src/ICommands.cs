/*
 * Declares the COM-visible contract through which COM clients drive this library. Its methods
 * cover initial item selection, typed key-value parameters, database and message-file setup,
 * dialogs and reports, and a data table filled column by column before a bulk insert. It also
 * covers JSON requests and numbered tools with named, typed inputs and results. Values come back
 * as int, bool or string returns, with extra values passed through out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace AutoCADInterface
{
    /// <summary>
    /// Dual binding lets clients call either through vtable slots or late-bound through IDispatch,
    /// so inserting or reordering members shifts the slots that existing clients expect.
    /// </summary>
    [ComVisible(true)]
    [Guid("5B1C7E2A-93D4-4F6B-8A0E-2C7D9F41B3E6")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICommands
    {
        bool SetItemToBeSelectedInitially(string itemName, int itemType);
        bool SetItemToBeSelectedInitiallyByDirIdAndType(int itemDirId, int itemType);
        bool SetItemToBeSelectedInitiallyByDirIdAndContentType(int itemDirId, int contentType);
        void ClearItemToBeSelectedInitially();
        /// <summary>
        /// Each Get method returns its value through an out parameter, separately from its bool
        /// result. The matching Set, Remove and Clear methods use the same string keys, with one
        /// pair for each value type.
        /// </summary>
        bool GetParameterString(string key, out string value);
        void SetParameterString(string key, string value);
        bool GetParameterInt(string key, out int value);
        void SetParameterInt(string key, int value);
        bool GetParameterUInt(string key, out uint value);
        void SetParameterUInt(string key, uint value);
        bool GetParameterDouble(string key, out double value);
        void SetParameterDouble(string key, double value);
        void RemoveParameter(string key);
        void ClearParameters();
        bool GetLastSelectedItem(out string itemName, out int itemType);
        /// <summary>
        /// The handle is an IntPtr so that it keeps pointer width in both 32-bit and 64-bit
        /// processes.
        /// </summary>
        void SetParentHwnd(IntPtr handle);
        void ClearParentHwnd();
        void KeepHardlockFeature(int featureID, int exists);
        int ConnectToDatabase(string db_server, string db_database, string db_user, string db_passwd, string db_loginMode);
        int LoadMsgFile(string msgFileName, string language, string language2, int showMsgNumbers);
        /// <summary>
        /// The C# default value is exported as an optional COM parameter, so clients may leave the
        /// flag out.
        /// </summary>
        int ShowElementManager(bool supressUebernahme = false);
        int ShowElementManagerEx(Guid id, bool supressUebernahme = false);
        void InitializeElementManagerEx(Guid id);
        int LoadDorrono(string iniFileName);
        int ShowElementManagerDialog(string iniFileName);
        int ShowBomReport(string currentOrder);
        int ShowBomReportForOrderWithId(string id);
        int ShowBomReportEx(string currentOrder, string reportName);
        string ShowPDTLinkPrincipleDlg();
        int ShowOrderDlg(IntPtr handleParent);
        int ShowSaveOrderDlg(IntPtr handleParent);
        int ShowAboutDlg(IntPtr handleParent);
        int ShowFavoritePrincipleDlg(IntPtr handleParent);
        bool ResetSettingsToDefault(int settingsType);
        int CreateBulkInserter();
        int BulkInserterBuildDataTable();
        int BulkInserterDataTableAddColumn(string ColumnName, int ColumnType, int ColumnDec, bool AllowNull);
        int BulkInserterDataTableNewRow();
        int BulkInserterDataTableAddRow();
        int BulkInserterDataTableFinish();
        /// <summary>
        /// Cells are addressed by column name, and each value type has its own Fill method so that
        /// it arrives strongly typed.
        /// </summary>
        int BulkInserterDataTableFillRowColumnString(string ColumnName, string ColumnContent);
        int BulkInserterDataTableFillRowColumnInt(string ColumnName, int ColumnContent);
        int BulkInserterDataTableFillRowColumnDateTime(string ColumnName, DateTime ColumnContent);
        int BulkInserterDataTableFillRowColumnBool(string ColumnName, bool ColumnContent);
        int BulkInserterDataTableFillRowColumnDecimal(string ColumnName, decimal ColumnContent);
        int BulkInserterDataTableFillRowColumnDouble(string ColumnName, double ColumnContent);
        int BulkInserterDataTableFillRowColumnGuid(string ColumnName, Guid ColumnContent);
        int BulkInserterBulkInsert(string sDestinationTableName);
        int receiveJsonRequest(string jsonString);
        int receiveJsonRequestResp(string jsonString, out string jsonStringResponce);
        int ShowDco(string supplier);
        int StartIfurn(string xmlFilePath, string supplier);
        int ShowIfurnConnectorDialog(string uniqID);
        int CalculateOrder(string orderName, int orderId);
        int SaveCmsIncident(string orderName, int orderId);
        int DeleteCmsIncident(string orderName, int orderId);
        int GetNextOrderIdFromRange(out string orderId, string rangeId);
        /// <summary>
        /// A tool is chosen by number, and its named inputs and results are set and read through
        /// the typed methods that follow.
        /// </summary>
        void DorronoTool(int toolNum);
        void DorronoToolParameterInt(string name, int parameter);
        void DorronoToolParameterString(string name, string parameter);
        void DorronoToolParameterDouble(string name, double parameter);
        int DorronoToolResultInt(string name);
        string DorronoToolResultString(string name);
        double DorronoToolResultDouble(string name);
        int GetAssemblyInfos(out string info);
        void SetCallingArxName(string arxName);
        void SetACADCommandInProgressFlag();
        void SetACADCommandResult(string result);
        int ExportIFC(string treeJS, string fileName, string connPath);
        /// <summary>
        /// COM has no overloading, so the type library exporter gives this second ExportIFC a
        /// decorated name that late-bound clients must use.
        /// </summary>
        int ExportIFC(string treeJS, string fileName, string connPath, double moveX, double moveY, double moveZ, double angleX, double angleY, double angleZ);
    }
}
