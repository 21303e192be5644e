/*
 * One price list entry: key, price, description, co-payment flag, item type and related insurance
 * item keys. The key list starts empty rather than null, so callers can add to it directly.
 * ItemType starts at 0, which is not a defined member.
 */
using DevExpress.Xpo;
using sytevel.Components.Preislistendienst.bl.CSVImport.Model.Enumerations;
using System.Collections.Generic;

namespace sytevel.Components.Preislistendienst.bl.CSVImport.Model
{
    public class PriceRate
    {
        public  List<string> InsuranceItemKeys
        {
            get { return this._InsuranceItemKeys; }
            set { this._InsuranceItemKeys = value; }
        }
        private List<string> _InsuranceItemKeys = new List<string>();
        public string ItemKey { get; set; }
        public double Price { get; set; }
        public string Description { get; set; }
        public bool CoPaymentRequired { get; set; }
        public ItemType ItemType { get; set; }
    }
}
