/*
 * Holds a chosen Stapel in memory only. The class and its property are NonPersistent, so nothing
 * here is written to the database. Its EntityContext attribute points selection at StapelContext,
 * which widens its filter for this class.
 */
using DevExpress.Xpo;
using NLog;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    [NonPersistent]
    public class KorrekturbelegAssistant : NonPersistentEntity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Adds no metadata rules for this class.
        /// </summary>
        public static void BuildMetadata(XPMetadataBuilder<KorrekturbelegAssistant> builder)
        {
        }

        public KorrekturbelegAssistant(Session session) : base(session)
        {
        }

        /// <summary>
        /// StapelContext supplies the Stapel choices; its OnUpdateFilter checks for this class as
        /// the source entity.
        /// </summary>
        [EntityContext(typeof(StapelContext))]
        [NonPersistent]
        public Stapel Stapel
        {
            get => this.stapel;
            set => SetPropertyValue<Stapel>(nameof(this.Stapel), ref this.stapel, value);
        }

        private Stapel stapel;

        protected override string GetCaption()
        {
            return "Korrekturbelege buchen";
        }
    }
}
