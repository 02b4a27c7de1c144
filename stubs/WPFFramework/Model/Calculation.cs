// Plain stand-in of the vendor's calculation article model (behind the licence check in CalculateOrder, never filled here).
namespace WPFFramework.Model.Calculation
{
    public class CheckArticleItemModel
    {
        public int dorronoId { get; set; }

        public string Ordername { get; set; }

        public string UserCalcPrinciple { get; set; }

        public string PVarString { get; set; }

        public decimal CalcPrice { get; set; }
    }
}
