/*
 * Seeds sample master data in its own Session: three position numbers, five search words and the
 * mappings between them, all on form 13. Search words are created once and shared, so one word can
 * rank different position numbers with different priorities. Import calls no save or commit; the
 * created objects stay in Session for the caller to persist.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Stammdatendienst.Model.Enumerations;
using sytevel.Common.Attributes;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;

namespace sytevel.Common.Stammdatendienst.Model
{
    [NonPersistent]
    public class HPNStammdatenAssistent : DBEntity
    {
        #region Static Fields

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor(s)

        public HPNStammdatenAssistent(Session session) : base(session) { }

        #endregion

        #region Static Methods

        #endregion

        #region Methods

        /// <summary>
        /// Every call creates new objects, so running it twice yields a second X0501, X0710 and
        /// X0711 with the same position numbers, and duplicate search words.
        /// </summary>
        public void Import()
        {
            //create hpn1
            HPN hpn = new HPN(Session) { PositionsNummer = "X0501" };

            // Each word object is reused by several mappings below, so KG and KRANKENGYMNASTIK
            // each end up linked to all three position numbers.
            HPNSuchwort sw_kg = new HPNSuchwort(Session) { Suchwort = "KG" };
            HPNSuchwort sw_kranken_gymnastik = new HPNSuchwort(Session) { Suchwort = "KRANKENGYMNASTIK" };
            HPNSuchwort sw_allgemein = new HPNSuchwort(Session) { Suchwort = "ALLGEMEIN" };

            HPNSuchwort sw_bobath = new HPNSuchwort(Session) { Suchwort = "BOBATH" };
            HPNSuchwort sw_vojta = new HPNSuchwort(Session) { Suchwort = "VOJTA" };

            // Adding to the Suchworte association collection links the mapping to this HPN,
            // filling its HPN reference.
            hpn.Suchworte.Add(new HPNSuchwortMapping(Session) { Suchwort = sw_kg, Muster = Muster.Muster13, Prioritaet = Prioritaet.Hoch });
            hpn.Suchworte.Add(new HPNSuchwortMapping(Session) { Suchwort = sw_kranken_gymnastik, Muster = Muster.Muster13, Prioritaet = Prioritaet.Hoch });
            hpn.Suchworte.Add(new HPNSuchwortMapping(Session) { Suchwort = sw_allgemein, Muster = Muster.Muster13, Prioritaet = Prioritaet.Normal });

            //create hpn2
            HPN hpn2 = new HPN(Session) { PositionsNummer = "X0710" };

            hpn2.Suchworte.Add(new HPNSuchwortMapping(Session) { Suchwort = sw_bobath, Muster = Muster.Muster13, Prioritaet = Prioritaet.Hoch });
            // KG is Hoch for X0501 but Normal here, so the same word weighs the two numbers
            // differently.
            hpn2.Suchworte.Add(new HPNSuchwortMapping(Session) { Suchwort = sw_kg, Muster = Muster.Muster13, Prioritaet = Prioritaet.Normal });
            hpn2.Suchworte.Add(new HPNSuchwortMapping(Session) { Suchwort = sw_kranken_gymnastik, Muster = Muster.Muster13, Prioritaet = Prioritaet.Normal });

            HPN hpn3 = new HPN(Session) { PositionsNummer = "X0711" };

            // Only the Hoch word tells X0711 apart from X0710: VOJTA here, BOBATH there.
            hpn3.Suchworte.Add(new HPNSuchwortMapping(Session) { Suchwort = sw_vojta, Muster = Muster.Muster13, Prioritaet = Prioritaet.Hoch });
            hpn3.Suchworte.Add(new HPNSuchwortMapping(Session) { Suchwort = sw_kg, Muster = Muster.Muster13, Prioritaet = Prioritaet.Normal });
            hpn3.Suchworte.Add(new HPNSuchwortMapping(Session) { Suchwort = sw_kranken_gymnastik, Muster = Muster.Muster13, Prioritaet = Prioritaet.Normal });
        }

        #endregion
    }
}
