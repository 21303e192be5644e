/*
 * Keeps a script name and file name in memory only. The class and both properties are
 * NonPersistent, so nothing reaches the database, although each setter still raises change
 * notification through SetPropertyValue.
 */
using DevExpress.Xpo;
using NLog;
using sytevel.Common.Core.Xpo;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    [NonPersistent]
    public class PowerShellScript : NonPersistentEntity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public PowerShellScript(Session session) : base(session)
        {
        }

        private string bezeichnung;

        [NonPersistent]
        public string Bezeichnung
        {
            get => this.bezeichnung;
            set => SetPropertyValue(nameof(this.Bezeichnung), ref this.bezeichnung, value);
        }

        private string dateiname;

        [NonPersistent]
        public string Dateiname
        {
            get => this.dateiname;
            set => SetPropertyValue(nameof(this.Dateiname), ref this.dateiname, value);
        }
    }
}
