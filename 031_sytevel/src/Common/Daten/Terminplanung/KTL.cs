/*
 * Provides KTL, a non-persistent entity holding copies of ClassificationKTL2015 entries so they
 * can be listed and bound without a table of their own. KTLContext fills its collection once, in
 * its constructor. It opens a separate UnitOfWork on the default TZalravia data layer and reads
 * every ClassificationKTL2015 row. For each row it creates a KTL in the context's own session,
 * copying the UOID and six other values. A KTL is identified by its UOID, which only the
 * constructor sets, and its caption is its UserKey.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.PF.Enumerations;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using NLog;
using sytevel.Core.bl.XPO.TZalravia.PF;
using sytevel.Common.Core.Xpo.Collections;

namespace sytevel.Common.Daten.Terminplanung
{
    [NonPersistent]
    public class KTL : NonPersistentBaseEntity
    {
        #region Private Fields

        private string uoid;
        private string caption;
        private string userKey;
        private string rootPath;
        private string body;
        private Context context;
        private Category category;

        #endregion

        #region [Logger]

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region [Public Static Methods]

        public static void BuildMetadata(XPMetadataBuilder<KTL> builder)
        {
        }

        #endregion

        #region [Public Constructors]

        /// <summary>
        /// The identity is fixed here; UOID has a private setter, so no outside code can re-key an
        /// instance after creation.
        /// </summary>
        public KTL(
            Session session,
            string uoid)
            : base(session)
        {
            this.UOID = uoid;
        }

        #endregion

        #region [Public Properties]

        [Key]
        [Persistent]
        public string UOID
        {
            get
            {
                return this.uoid;
            }
            private set
            {
                SetPropertyValue(nameof(UOID), ref this.uoid, value);
            }
        }

        [NonPersistent]
        public string Caption
        {
            get
            {
                return this.caption;
            }
            set
            {
                SetPropertyValue(nameof(Caption), ref this.caption, value);
            }
        }

        [NonPersistent]
        public string UserKey
        {
            get
            {
                return this.userKey;
            }
            set
            {
                SetPropertyValue(nameof(UserKey), ref this.userKey, value);
            }
        }

        [NonPersistent]
        public string RootPath
        {
            get
            {
                return this.rootPath;
            }
            set
            {
                SetPropertyValue(nameof(RootPath), ref this.rootPath, value);
            }
        }

        [NonPersistent]
        public string Body
        {
            get
            {
                return this.body;
            }
            set
            {
                SetPropertyValue(nameof(Body), ref this.body, value);
            }
        }

        [NonPersistent]
        public Context Context
        {
            get
            {
                return this.context;
            }
            set
            {
                SetPropertyValue(nameof(Context), ref this.context, value);
            }
        }

        [NonPersistent]
        public Category Category
        {
            get
            {
                return this.category;
            }
            set
            {
                SetPropertyValue(nameof(Category), ref this.category, value);
            }
        }

        #endregion

        #region [Protected Methods]

        /// <summary>
        /// Registers this object with the session as a non-persistent object, but only when the
        /// session is an XPUnitOfWork and GetIdentity returns a non-empty UOID; with a plain
        /// Session or a null or empty UOID it does nothing.
        /// </summary>
        protected void OnUOIDChanged()
        {
            if (this.Session.IsInstanceOf(typeof(XPUnitOfWork)))
            {
                if (!string.IsNullOrEmpty(this.GetIdentity()))
                {
                    (this.Session as XPUnitOfWork).AddNonPersistentObject(this);
                }
            }
        }

        #endregion

        #region [Public Methods]

        public override string GetIdentity()
        {
            return this.UOID;
        }

        /// <summary>
        /// string.Format renders a null UserKey as an empty caption instead of throwing.
        /// </summary>
        protected override string GetCaption()
        {
            return string.Format("{0}", this.UserKey);
        }

        #endregion
    }

    [NonPersistent]
    public class KTLContext : NonPersistentEntityContext<KTL>
    {
        #region [Constructors]

        public KTLContext(Session session)
            : base(session)
        {
            // The list is built once here, so rows added to ClassificationKTL2015 later appear
            // only in a newly created context.
            this.Collection = new EntityBindingList<KTL>(this.GetKTLCollection(this.Session));
        }

        #endregion

        #region [Private Methods]

        private XPCollection<KTL> GetKTLCollection(
            Session session)
        {
            // Loading is turned off by the false argument, so this collection never queries KTL
            // itself and holds just the objects added below.
            var result = new XPCollection<KTL>(session, false);
            // Source rows are read through their own UnitOfWork, disposed after the loop; each KTL
            // is created in the caller's session, not in this one.
            using (var unitOfWork = new UnitOfWork(CurrentDatabase.GetDefaultDataLayer<sytevel.Core.bl.XPO.TZalravia.Database.TZalraviaDataLayer>()))
            {
                foreach (var ktl2015 in new XPQuery<ClassificationKTL2015>(unitOfWork))
                {
                    // No duplicate check: two source rows with the same UOID give two KTL objects
                    // with the same key.
                    var ktl = new KTL(session, ktl2015.UOID);
                    ktl.UserKey = ktl2015.UserKey;
                    ktl.Caption = ktl2015.Caption;
                    ktl.Category = ktl2015.Category;
                    ktl.Context = ktl2015.Context;
                    ktl.RootPath = ktl2015.RootPath;
                    ktl.Body = ktl2015.Body;
                    result.Add(ktl);
                }
            }

            return result;
        }


        #endregion
    }
}
