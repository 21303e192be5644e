/*
 * Links one position number to one search word, stored in the "HPNSuchwortMapping" table with a
 * form type and a priority. Both references are association ends: HPN pairs with HPN.Suchworte and
 * Suchwort pairs with HPNSuchwort.SuchwortMappings. BuildMetadata requires a search word and
 * forbids mapping the same word twice to one position number. Default sets form 13 and normal
 * priority, then looks up the words ALLGEMEIN and KG in the session and offers them as alternative
 * Suchwort values.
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
using sytevel.Common.Extensions;

namespace sytevel.Common.Stammdatendienst.Model
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ObjectTypes.HPN_SUCHWORTMAPPING)]
    public class HPNSuchwortMapping : HPNSuchwortMappingBase
    {
        #region Static Fields

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor(s)

        public HPNSuchwortMapping(Session session) : base(session) { }

        #endregion

        #region Meta-Data

        public static void BuildMetadata(XPMetadataBuilder<HPNSuchwortMapping> builder)
        {
            // The predicate reads x.Suchwort, the same value as p, and fails only when it is null.
            builder.Property(x => x.Suchwort)
                    .Required(
                    (p, x) =>
                    {
                        if (x.Suchwort == null) { return false; }

                        return true;

                    }, (p, x) => { return "Bitte wählen Sie ein Suchwort aus."; });

            // The message reads x.Suchwort and x.HPN; it is built only on failure, and failure
            // needs both to be non-null.
            builder.Property(x => x.Suchwort)
                    .MatchesInstanceRule(
                    (p, x) =>
                    {
                        // When either side is null the duplicate check passes, leaving a missing
                        // word to the rule above.
                        if (x.Suchwort != null && x.HPN != null)
                        {
                            // Checks the HPN's in-memory Suchworte collection and skips this
                            // mapping by Equals. Muster is not compared, so a second KG mapping on
                            // X0501 fails even when its form type differs.
                            if (x.HPN.Suchworte.Where(swm => x.Suchwort.Equals(swm.Suchwort) && !swm.Equals(x)).Count() > 0)
                            {
                                return false;
                            }

                            return true;
                        }

                        return true;

                    }, (p, x) => { return string.Format("Das Suchwort '{0}' wurde der Positionsnummer '{1}' bereits zugeordnet.", x.Suchwort.Suchwort, x.HPN.PositionsNummer); });
        }

        #endregion

        #region Persistent Properties

        Muster muster;
        [Persistent("Muster")]
        public Muster Muster
        {
            get { return muster; }
            set { SetPropertyValue("Muster", ref muster, value); }
        }

        Prioritaet prioritaet;
        [Persistent("Prioritaet")]
        public Prioritaet Prioritaet
        {
            get { return prioritaet; }
            set { SetPropertyValue("Prioritaet", ref prioritaet, value); }
        }

        HPNSuchwort suchwort;
        /// <summary>
        /// Picks the search word from HPNSuchwortContext; the other end is
        /// HPNSuchwort.SuchwortMappings.
        /// </summary>
        [EntityContext(typeof(HPNSuchwortContext)), Association]
        public HPNSuchwort Suchwort
        {
            get { return suchwort; }
            set { SetPropertyValue("Suchwort", ref suchwort, value); }
        }

        HPN hpn;
        [Association]
        public HPN HPN
        {
            get { return hpn; }
            set { SetPropertyValue("HPN", ref hpn, value); }
        }

        #endregion

        #region Calculated Properties

        #endregion

        #region Custom Methods

        /// <summary>
        /// Sets form 13 and normal priority on new mappings after base.Default() has run.
        /// </summary>
        protected override void Default()
        {
            base.Default();

            Muster = Muster.Muster13;
            Prioritaet = Prioritaet.Normal;

            // Matches the stored word exactly. FirstOrDefault returns null when it is missing, for
            // example before Import has created ALLGEMEIN and KG.
            HPNSuchwort defaultSW1 = new XPQuery<HPNSuchwort>(base.Session).Where(sw => sw.Suchwort == "ALLGEMEIN").FirstOrDefault();
            HPNSuchwort defaultSW2 = new XPQuery<HPNSuchwort>(base.Session).Where(sw => sw.Suchwort == "KG").FirstOrDefault();

            // Both lookups are passed on as found, possibly null, with ALLGEMEIN before KG.
            this.AddAlternativePropertyValue("Suchwort", defaultSW1);
            this.AddAlternativePropertyValue("Suchwort", defaultSW2);
        }

        /// <summary>
        /// Leaves a part empty when HPN or Suchwort is null, as on a freshly defaulted mapping; example "X0501
        /// -&gt; KG (Muster 13)".
        /// </summary>
        protected override string GetCaption() { return string.Format("{0} -> {1} ({2})", this.HPN?.PositionsNummer, Suchwort?.Suchwort, Muster.GetEnumCaption()); }

        #endregion
    }
}
