/*
 * In-memory mail object implementing IMail, with sender, recipient, subject and message text. The
 * class and all four properties are NonPersistent, so nothing here reaches a database table.
 * SetPropertyValue still raises XPO change notifications for each property. The Daten IEntity view
 * exposes base.Identity as its ID.
 */
using DevExpress.Xpo;

using sytevel.Common.Core.Daten;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.SYREVAN.Daten.Sonstige;

namespace sytevel.Core.bl.XPO.TZalravia.DB
{
    [NonPersistent]
    public class NonPersistentMail : NonPersistentEntity, IMail, sytevel.Common.Core.Daten.IEntity
    {
        public NonPersistentMail(Session session) : base(session)
        {
        }

        private string absender;
        [NonPersistent]
        public string Absender
        {
            get
            {
                return absender;
            }
            set
            {
                SetPropertyValue(nameof(Absender), ref absender, value);
            }
        }

        private string empfaenger;
        [NonPersistent]
        public string Empfaenger
        {
            get
            {
                return empfaenger;
            }
            set
            {
                SetPropertyValue(nameof(Empfaenger), ref empfaenger, value);
            }
        }

        private string betreff;
        [NonPersistent]
        public string Betreff
        {
            get
            {
                return betreff;
            }
            set
            {
                SetPropertyValue(nameof(Betreff), ref betreff, value);
            }
        }

        private string nachricht;
        [NonPersistent]
        public string Nachricht
        {
            get
            {
                return nachricht;
            }
            set
            {
                SetPropertyValue(nameof(Nachricht), ref nachricht, value);
            }
        }

        #region IEntity

        /// <summary>
        /// The ID comes from the base entity's Identity; this class does not assign one.
        /// </summary>
        string sytevel.Common.Core.Daten.IEntity.ID => base.Identity;

        #endregion
    }
}
