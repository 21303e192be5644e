/*
 * Abstract preferences record, stored in ICPREF and derived from AM._Preferences, that ties
 * settings to a document type and references a price group. RehaExercise.InitCase queries these
 * records, takes the first one whose DocumentType matches and copies its PriceGroup onto the case.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Common.Core.Xpo.Converters;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [Persistent("ICPREF")]
    [DBObjectType(ClassID = "54")]
    public abstract class _Preferences
        : AM._Preferences
    {
        public _Preferences(DevExpress.Xpo.Session session) : base(session) { }

        #region Persistent Properties

        /// <summary>
        /// Stored as a two-character string through the enum converter; this is the column that
        /// RehaExercise's query filters on.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<DocumentType>))]
        [Persistent("DocumentType"), Size(2)]
        public DocumentType DocumentType
        {
            get { return this.documentType; }
            set { SetPropertyValue<DocumentType>("DocumentType", ref this.documentType, value); }
        }

        private DocumentType documentType;

        #endregion

        #region References

        [Association]
        public RS.Group PriceGroup
        {
            get { return this.priceGroup; }
            set { SetPropertyValue<RS.Group>("PriceGroup", ref this.priceGroup, value); }
        }

        private RS.Group priceGroup;

        #endregion
    }
}
