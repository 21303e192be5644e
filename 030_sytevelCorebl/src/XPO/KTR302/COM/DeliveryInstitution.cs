/*
 * Mutable implementation of IDeliveryInstitution: every property has a public setter so a caller
 * can fill it, while the interface exposes the same members read-only.
 */
namespace sytevel.Core.bl.XPO.KTR302.COM
{
    public class DeliveryInstitution : IDeliveryInstitution
    {
        #region Properties

        public string InstitutionNo { get; set; }
        public string Name_1 { get; set; }
        public string Name_2 { get; set; }
        public string Name_3 { get; set; }
        public string Name_4 { get; set; }
        public string Street { get; set; }
        public string ZIP { get; set; }
        public string City { get; set; }

        #endregion
    }
}
