// Plain stand-in of the vendor's order data and favourite principle view models: they keep what they are given and hand it back.
using System.Collections.Generic;
using dorrono.Base;
using dorrono.Data;
using dorrono.MVVMHelper;
using ElementManagerControl.View.OrderData;

namespace ElementManagerControl.ViewModel.Content.OrderData
{
    public class OrderDataMainWindowViewModel : ViewModelBaseDisposable
    {
        private readonly uint _saveFlags;
        private readonly string _adressSettings;
        private readonly string _widthSettings;
        private readonly string _barcode;
        private Dictionary<string, bool> _controlSettings;

        public OrderDataMainWindowViewModel(OrderDataMainWindowView view, int iMode, uint saveFlags, string emptyParameter, string guiSettings, string adressSettings, string widthSettings, string regKey, string barcode)
        {
            _saveFlags = saveFlags;
            _adressSettings = adressSettings;
            _widthSettings = widthSettings;
            _barcode = barcode;
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "OrderDataMainWindowViewModel: mode " + iMode);
        }

        public string CurrentOrderToLoad { get; private set; }

        public string CurrentOrderType { get; private set; }

        public string CurrentOrderProdID { get; private set; }

        public void PreSelectElement(string orderName, string orderType)
        {
            CurrentOrderToLoad = orderName;
            CurrentOrderType = orderType;
        }

        public void SetControlSettings(Dictionary<string, bool> controlSettings)
        {
            _controlSettings = controlSettings;
        }

        public Dictionary<string, bool> GetControlSettings()
        {
            return _controlSettings;
        }

        public string GetAdressSettings()
        {
            return _adressSettings;
        }

        public string GetSplitterWidth()
        {
            return _widthSettings;
        }

        public string GetSaveDocmanPrinciple()
        {
            return string.Empty;
        }

        public string GetSaveBarcodePrinciple()
        {
            return _barcode;
        }

        public uint GetSaveOptions()
        {
            return _saveFlags;
        }
    }

    public class FavoritePrincipleItemSelectViewModel : ViewModelBaseDisposable
    {
        private readonly string _favoriteName;

        public FavoritePrincipleItemSelectViewModel(FavoritePrincipleItemSelectView view, ISQLConnect sql, string favoriteType, string favoriteName)
        {
            _favoriteName = favoriteName;
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "FavoritePrincipleItemSelectViewModel: " + favoriteType + " " + favoriteName);
        }

        public string GetPrincipleName()
        {
            return _favoriteName;
        }

        public void UnInit()
        {
        }
    }
}
