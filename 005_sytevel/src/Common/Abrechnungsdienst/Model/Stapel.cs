/*
 * Stores a named batch in table Stapel that groups Korrekturbeleg objects through an association.
 * BuildMetadata makes Name required, with a German message shown when it is missing.
 */
using DevExpress.Xpo;
using NLog;
using sytevel.Common.Abrechnungsdienst.Model;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    [Persistent("Stapel")]
    public class Stapel : DBEntity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static void BuildMetadata(XPMetadataBuilder<Stapel> builder)
        {
            // Required takes a callback whose returned text is the validation message used when
            // Name is empty.
            _ = builder.Property(x => x.Name).Required(( p, x) =>
            {
                return "Bitte geben Sie einen Namen an.";
            });
        }

        public Stapel(Session session ) : base(session)
        {
        }

        private string name;

        [Persistent]
        public string Name
        {
            get => this.name;
            set => SetPropertyValue(nameof(this.Name), ref name, value);
        }

        /// <summary>
        /// Counterpart of the association on Korrekturbeleg; Invoice also holds a Korrekturbelege
        /// collection.
        /// </summary>
        [Association]
        public XPCollection<Korrekturbeleg> Korrekturbelege => GetCollection<Korrekturbeleg>(nameof(Korrekturbelege));
    }
}
