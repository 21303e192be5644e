/*
 * Maps the shared _KtrEntry columns onto the KTR302_KBV table, which the controller searches when
 * KTR302 has no match, and adds five columns of its own. Each added property keeps its value in a
 * backing field and writes through SetPropertyValue, so XPO sees the change.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.KTR302.Model;
using Enumerations = sytevel.Core.bl.XPO.KTR302.Model.Enumerations;
using converters = sytevel.Common.Core.Xpo.Converters;


namespace sytevel.Core.bl.XPO.KTR302.Model
{
    /// <summary>
    /// Kompletter KTR302 Eintrag
    /// </summary>
    [Persistent("KTR302_KBV")]
    public class KtrReadOnlyEntry : _KtrEntry
    {
        #region properties


        bool isReadOnlyInsurance;
        /// <summary>
        /// The property name differs from its column name IsReadOnly; LINQ queries use the property
        /// name and the table uses the column name.
        /// </summary>
        [Persistent("IsReadOnly")]
        public bool IsReadOnlyInsurance
        {
            get { return isReadOnlyInsurance; }
            // The property name is passed as a string literal here, unlike DocumentType's nameof,
            // so renaming the property requires updating this string by hand.
            set { SetPropertyValue( "IsReadOnlyInsurance", ref isReadOnlyInsurance, value); }
        }


        Enumerations.DocumentType documentType;
        /// <summary>
        /// The enum is stored as text through EnumStringValueConverter rather than as a number, in
        /// a column sized to two characters.
        /// </summary>
        [ValueConverter(typeof(converters.EnumStringValueConverter<Enumerations.DocumentType>))]
        [Persistent("DocType"), Size(2)]
        public Enumerations.DocumentType DocumentType
        {
            get { return documentType; }
            set { SetPropertyValue(nameof(DocumentType), ref documentType, value); }
        }


        bool isCoPaymentRequired;
        [Persistent("CoPayment")]
        public bool IsCoPaymentRequired
        {
            get { return isCoPaymentRequired; }
            set { SetPropertyValue("IsCoPaymentRequired", ref isCoPaymentRequired, value); }
        }


        string priceGroup;
        [Persistent("PriceGroup"), Size(10)]
        public string PriceGroup
        {
            get { return priceGroup; }
            set { SetPropertyValue("PriceGroup", ref priceGroup, value); }
        }


        bool isInactive;
        [Persistent("IsInactive")]
        public bool IsInactive
        {
            get { return isInactive; }
            set { SetPropertyValue("IsInactive", ref isInactive, value); }
        }


        #endregion
        #region ctor
        public KtrReadOnlyEntry(Session session)
            : base(session)
        {
        }
        #endregion
    }

}
