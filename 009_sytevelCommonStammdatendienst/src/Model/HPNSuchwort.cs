/*
 * Persists one search word in the "HPNSuchwort" table and lists the mappings that tie it to
 * position numbers. Its only validation rule checks the word against SUCHWORT_REGEX. The caption
 * is the word itself.
 */
using System;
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
    [DBObjectType(ObjectTypes.HPN_SUCHWORT)]
    public class HPNSuchwort : HPNSuchwortBase
    {
        #region Constants

        /// <summary>
        /// Public so other code can apply the same pattern; the character class covers the ASCII
        /// letters and digits named in the error message.
        /// </summary>
        public const string SUCHWORT_REGEX = "[A-Za-z0-9]+";

        #endregion

        #region Static Fields

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor(s)

        public HPNSuchwort(Session session) : base(session) { }

        #endregion

        #region Meta-Data

        public static void BuildMetadata(XPMetadataBuilder<HPNSuchwort> builder)
        {
            // On failure the message quotes the word and adds a line break before listing the
            // valid characters.
            builder.Property(x => x.Suchwort)
                .MatchesRegularExpression(SUCHWORT_REGEX, System.Text.RegularExpressions.RegexOptions.IgnoreCase, (p, x) => string.Format("Das Suchwort '{0}' enthält ungültige Zeichen." + Environment.NewLine + " Gültige Zeichen sind 'A-Z, a-z, 0-9'", p));
        }

        #endregion

        #region Persistent Properties

        string suchwort;
        [Persistent("Suchwort"), Size(255)]
        public string Suchwort
        {
            get { return suchwort; }
            set { SetPropertyValue("Suchwort", ref suchwort, value); }
        }

        /// <summary>
        /// The other end of HPNSuchwortMapping.Suchwort; it holds every position-number link of
        /// this word.
        /// </summary>
        [Association]
        public XPCollection<HPNSuchwortMapping> SuchwortMappings
        {
            get { return GetCollection<HPNSuchwortMapping>("SuchwortMappings"); }
        }

        #endregion

        #region Calculated Properties

        #endregion

        #region Custom Methods

        /// <summary>
        /// The caption is just the word, for example "KG".
        /// </summary>
        protected override string GetCaption() { return string.Format("{0}", Suchwort); }

        #endregion
    }
}
