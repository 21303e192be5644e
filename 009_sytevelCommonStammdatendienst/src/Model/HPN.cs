/*
 * Persists a position-number entry: a number of up to 10 characters, a description of up to 255,
 * and its search-word mappings. It is stored in the "HPN" table of HPNBase through parent-table
 * inheritance. BuildMetadata registers the validation rules for both fields, including a database
 * check that no other entry uses the same position number. The display caption joins number and
 * description.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Stammdatendienst.Model.Enumerations;
using sytevel.Common.Attributes;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;

namespace sytevel.Common.Stammdatendienst.Model
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ObjectTypes.HPN)]
    public class HPN : HPNBase
    {
        #region Static Fields

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor(s)

        public HPN(Session session) : base(session) { }

        #endregion

        #region Meta-Data

        /// <summary>
        /// Registers the rules that validation applies to HPN objects; the German texts are the
        /// messages shown when a rule fails.
        /// </summary>
        public static void BuildMetadata(XPMetadataBuilder<HPN> builder)
        {
            builder.Property(x => x.PositionsNummer)
                    .Required(false, (p, x) => string.Format("Bitte geben Sie eine Positionsnummer an."))
                        .MatchesInstanceRule(
                            (p, x) =>
                            {
                                // A null or empty position number passes this rule, so only filled
                                // numbers are checked for uniqueness.
                                if (!string.IsNullOrEmpty(p))
                                {
                                    // The lookup runs in a nested unit of work that the using
                                    // block disposes as soon as the check ends.
                                    using (NestedUnitOfWork nestedUow = x.Session.BeginNestedUnitOfWork())
                                    {
                                        // Leaving out the object's own Identity keeps it from
                                        // matching itself on re-validation; another HPN that
                                        // already holds "X0501" makes a new "X0501" fail.
                                        if (new XPQuery<HPN>(nestedUow).Where(hpn => hpn.PositionsNummer == p && hpn.Identity != x.Identity).Count() > 0)
                                        {
                                            return false;
                                        }
                                    }
                                }

                                return true;
                            }, (p, x) => string.Format("Es existiert bereits eine HPN mit der Positionsnummer '{0}'.", p));

            builder.Property(x => x.Bezeichnung)
                    .Required(false, (p, x) => string.Format("Bitte geben Sie eine Bezeichnung an."));
        }

        #endregion

        #region Persistent Properties

        string positionsNummer;
        [Persistent("PositionsNummer"), Size(10)]
        public string PositionsNummer
        {
            get { return positionsNummer; }
            set { SetPropertyValue("PositionsNummer", ref positionsNummer, value); }
        }

        string bezeichnung;
        [Persistent("Bezeichnung"), Size(255)]
        public string Bezeichnung
        {
            get { return bezeichnung; }
            set { SetPropertyValue("Bezeichnung", ref bezeichnung, value); }
        }

        /// <summary>
        /// The other end is HPNSuchwortMapping.HPN; EntityContext names HPNSuchwortContext as the
        /// source of choices for this collection.
        /// </summary>
        [EntityContext(typeof(HPNSuchwortContext)), Association]
        public XPCollection<HPNSuchwortMapping> Suchworte
        {
            get { return GetCollection<HPNSuchwortMapping>("Suchworte"); }
        }

        #endregion

        #region Calculated Properties

        #endregion

        #region Custom Methods

        /// <summary>
        /// For example "X0501 - KG"; a null description leaves "X0501 - ".
        /// </summary>
        protected override string GetCaption() { return string.Format("{0} - {1}", PositionsNummer, Bezeichnung); }

        #endregion
    }
}
