/*
 * Keeps an in-memory list of KTR302 payer records and shows it through a filtered context.
 * KostentraegerInfo mirrors eighteen fields of a KTR302 payer row and lives in an in-memory unit
 * of work of the default TZalravia data layer. LoadEntitiesAsync fills that store: it opens the
 * KTR302 database named by the data layer's KTR302 controller and reads matching rows from
 * KtrEntry and from KtrReadOnlyEntry. It then creates one KostentraegerInfo per row and commits
 * them all at once. KostentraegerInfoContext lists these objects without allowing new ones; it
 * starts with a criterion on Identity and clears it in OnUpdateFilter.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using NLog;
using sytevel.Core.bl.XPO.KTR302.Database;
using sytevel.Core.bl.XPO.KTR302.Model;
using sytevel.Core.bl.XPO.KTR302.Model.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using sytevel.Core.bl.XPO.TZalravia.PF;
using sytevel.Core.bl.XPO.TZalravia.PF.Enumerations;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Collections;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Service.Core.Xpo.Ads;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace sytevel.Common.SYREVAN.Contexts
{
    /// <summary>
    /// The Persistent attribute maps the class under the name Kostentraeger rather than its class
    /// name; in the shown code instances are created only by LoadEntitiesAsync.
    /// </summary>
    [InMemoryEntity]
    [Persistent("Kostentraeger")]
    public class KostentraegerInfo : DBEntity
    {
        #region [Private Fields]

        /// <summary>
        /// One backing field per stored value; every property writes through SetPropertyValue, so
        /// each change raises XPO's change notification for that property.
        /// </summary>
        private Bundesland bundesland;
        private KV_Bezirk kvbezirk;
        private Abrechnungscode abrechnungscode;
        private string ik;
        private string kurzbezeichnung;
        private bool isVKRP;
        private bool isKTR;
        private bool isNetz;
        private bool isDAV;
        private bool isPapier;
        /// <summary>
        /// Nullable so that an open start or end of validity can be held as null.
        /// </summary>
        private DateTime? gueltigVon;
        private DateTime? gueltigBis;
        /// <summary>
        /// These four IK numbers sit beside the flags IsKTR, IsNetz, IsDAV and IsPapier; the loader
        /// copies each pair as it stands and does not check one against the other.
        /// </summary>
        private string ik_KTR;
        private string ik_Netz;
        private string ik_DAV;
        private string ik_Papier;
        private string name1;
        private string name2;


        #endregion

        #region [Private Static Fields]

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region [Public Static Methods]

        /// <summary>
        /// Left empty, so the class and property attributes are the whole mapping.
        /// </summary>
        public static void BuildMetadata(XPMetadataBuilder<KostentraegerInfo> builder)
        {
        }

        #endregion

        #region [Public Constructors] 

        public KostentraegerInfo(
            Session session)
            : base(session)
        {
        }

        #endregion

        #region [Public Properties]

        [Persistent]
        public Bundesland Bundesland
        {
            get
            {
                return this.bundesland;
            }
            set
            {
                SetPropertyValue(nameof(Bundesland), ref this.bundesland, value);
            }
        }

        [Persistent]
        public KV_Bezirk KV_Bezirk
        {
            get
            {
                return this.kvbezirk;
            }
            set
            {
                SetPropertyValue(nameof(KV_Bezirk), ref this.kvbezirk, value);
            }
        }

        [Persistent]
        public Abrechnungscode Abrechnungscode
        {
            get
            {
                return this.abrechnungscode;
            }
            set
            {
                SetPropertyValue(nameof(Abrechnungscode), ref this.abrechnungscode, value);
            }
        }

        [Persistent]
        public string IK
        {
            get
            {
                return this.ik;
            }
            set
            {
                SetPropertyValue(nameof(IK), ref this.ik, value);
            }
        }

        [Persistent]
        public string Kurzbezeichnung
        {
            get
            {
                return this.kurzbezeichnung;
            }
            set
            {
                SetPropertyValue(nameof(Kurzbezeichnung), ref this.kurzbezeichnung, value);
            }
        }

        [Persistent]
        public bool IsVKRP
        {
            get
            {
                return this.isVKRP;
            }
            set
            {
                SetPropertyValue(nameof(IsVKRP), ref this.isVKRP, value);
            }
        }

        [Persistent]
        public bool IsKTR
        {
            get
            {
                return this.isKTR;
            }
            set
            {
                SetPropertyValue(nameof(IsKTR), ref this.isKTR, value);
            }
        }

        [Persistent]
        public bool IsNetz
        {
            get
            {
                return this.isNetz;
            }
            set
            {
                SetPropertyValue(nameof(IsNetz), ref this.isNetz, value);
            }
        }

        [Persistent]
        public bool IsDAV
        {
            get
            {
                return this.isDAV;
            }
            set
            {
                SetPropertyValue(nameof(IsDAV), ref this.isDAV, value);
            }
        }

        [Persistent]
        public bool IsPapier
        {
            get
            {
                return this.isPapier;
            }
            set
            {
                SetPropertyValue(nameof(IsPapier), ref this.isPapier, value);
            }
        }

        [Persistent]
        public DateTime? GueltigVon
        {
            get
            {
                return this.gueltigVon;
            }
            set
            {
                SetPropertyValue(nameof(GueltigVon), ref this.gueltigVon, value);
            }
        }

        [Persistent]
        public DateTime? GueltigBis
        {
            get
            {
                return this.gueltigBis;
            }
            set
            {
                SetPropertyValue(nameof(GueltigBis), ref this.gueltigBis, value);
            }
        }

        [Persistent]
        public string IK_KTR
        {
            get
            {
                return this.ik_KTR;
            }
            set
            {
                SetPropertyValue(nameof(IK_KTR), ref this.ik_KTR, value);
            }
        }

        [Persistent]
        public string IK_Netz
        {
            get
            {
                return this.ik_Netz;
            }
            set
            {
                SetPropertyValue(nameof(IK_Netz), ref this.ik_Netz, value);
            }
        }

        [Persistent]
        public string IK_DAV
        {
            get
            {
                return this.ik_DAV;
            }
            set
            {
                SetPropertyValue(nameof(IK_DAV), ref this.ik_DAV, value);
            }
        }

        [Persistent]
        public string IK_Papier
        {
            get
            {
                return this.ik_Papier;
            }
            set
            {
                SetPropertyValue(nameof(IK_Papier), ref this.ik_Papier, value);
            }
        }

        [Persistent]
        public string Name1
        {
            get
            {
                return this.name1;
            }
            set
            {
                SetPropertyValue(nameof(Name1), ref this.name1, value);
            }
        }

        [Persistent]
        public string Name2
        {
            get
            {
                return this.name2;
            }
            set
            {
                SetPropertyValue(nameof(Name2), ref this.name2, value);
            }
        }

        #endregion

        #region [Protected Methods]

        /// <summary>
        /// The caption shows the IK alone; a null IK becomes an empty caption through
        /// string.Format.
        /// </summary>
        protected override string GetCaption()
        {
            return string.Format("{0}", this.IK);
        }

        #endregion
    }

    [NonPersistent]
    public class KostentraegerInfoContext : InMemoryFilteredEntityContext<KostentraegerInfo>
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #region [Public Static Methods]

        /// <summary>
        /// Fills the in-memory store in one pass from two KTR302 sources that share four
        /// conditions: billing code Krankengymnast_Physiotherapeut, KV district Berlin, state
        /// Berlin and IsVKRP true. Rows are appended without merging, so an IK found in both
        /// tables, or twice in one, yields two KostentraegerInfo objects. An exception in either
        /// query skips CommitChangesAsync and the closing log line.
        /// </summary>
        public static async Task LoadEntitiesAsync()
        {
            _logger.Debug("read kostentraegerinfo from ktr302 ...");
            // DataSource and ServerType for KTR302 come from the controller of the default data
            // layer, so the loader reads whichever database that controller names.
            var client = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().GetKtr302Controller();
            // SchemaAlreadyExists means the KTR302 tables must already be there; XPO does not
            // create or change them for this connection.
            var hmr2011KTR302DataLayer = KTR302ConnectionHelper.GetKTR302DataLayer(client.DataSource, client.ServerType, AutoCreateOption.SchemaAlreadyExists);
            // The usings dispose in reverse order, in-memory unit of work first, then the KTR302
            // session, then the data layer, so the session is closed before its layer.
            using (IDataLayer dataLayer = hmr2011KTR302DataLayer)
            {
                using (var ktr302Session = new UnitOfWork(dataLayer))
                {
                    using (var unitOfWork = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().CreateInMemoryUnitOfWork())
                    {
                        // First source. There is no inactive filter here; inactive rows are left
                        // out only for the second source.
                        // Berlin for BE/BE18; billing code 22 stands for "TI", which has no counterpart in the KTR302 codes (a guess).
                        var ktrEntryCollection = await new XPQuery<KtrEntry>(ktr302Session).Where(ktr => ktr.Abrechnungscode == Abrechnungscode.Krankengymnast_Physiotherapeut && ktr.KV_Bezirk == KV_Bezirk.Berlin && ktr.IsVKRP == true && ktr.Bundesland == Bundesland.Berlin).ToListAsync();
                        // Each match becomes a new object in the in-memory unit of work; the 18
                        // assignments cover every stored field, so a field added to
                        // KostentraegerInfo needs a line here and in the second loop.
                        foreach (var ktrEntry in ktrEntryCollection)
                        {
                            var kITinfo = new KostentraegerInfo(unitOfWork);
                            kITinfo.Abrechnungscode = ktrEntry.Abrechnungscode;
                            kITinfo.Bundesland = ktrEntry.Bundesland;
                            kITinfo.GueltigBis = ktrEntry.GueltigBis;
                            kITinfo.GueltigVon = ktrEntry.GueltigVon;
                            kITinfo.IK = ktrEntry.IK;
                            kITinfo.IK_DAV = ktrEntry.IK_DAV;
                            kITinfo.IK_KTR = ktrEntry.IK_KTR;
                            kITinfo.IK_Netz = ktrEntry.IK_Netz;
                            kITinfo.IK_Papier = ktrEntry.IK_Papier;
                            kITinfo.IsDAV = ktrEntry.IsDAV;
                            kITinfo.IsKTR = ktrEntry.IsKTR;
                            kITinfo.IsNetz = ktrEntry.IsNetz;
                            kITinfo.IsPapier = ktrEntry.IsPapier;
                            kITinfo.IsVKRP = ktrEntry.IsVKRP;
                            kITinfo.Kurzbezeichnung = ktrEntry.Kurzbezeichnung;
                            kITinfo.KV_Bezirk = ktrEntry.KV_Bezirk;
                            kITinfo.Name1 = ktrEntry.Name1;
                            kITinfo.Name2 = ktrEntry.Name2;
                        }
                        // ToListAsync finishes the KTR302 read before any object is built, and the
                        // copy below matches the one for KtrEntry field for field.
                        var ktrReadOnlyEntryCollection = await new XPQuery<KtrReadOnlyEntry>(ktr302Session).Where(ktr => ktr.Abrechnungscode == Abrechnungscode.Krankengymnast_Physiotherapeut && ktr.KV_Bezirk == KV_Bezirk.Berlin && ktr.IsVKRP == true && ktr.Bundesland == Bundesland.Berlin && ktr.IsInactive == false).ToListAsync();
                        foreach (var ktrEntry in ktrReadOnlyEntryCollection)
                        {
                            var kITinfo = new KostentraegerInfo(unitOfWork);
                            kITinfo.Abrechnungscode = ktrEntry.Abrechnungscode;
                            kITinfo.Bundesland = ktrEntry.Bundesland;
                            kITinfo.GueltigBis = ktrEntry.GueltigBis;
                            kITinfo.GueltigVon = ktrEntry.GueltigVon;
                            kITinfo.IK = ktrEntry.IK;
                            kITinfo.IK_DAV = ktrEntry.IK_DAV;
                            kITinfo.IK_KTR = ktrEntry.IK_KTR;
                            kITinfo.IK_Netz = ktrEntry.IK_Netz;
                            kITinfo.IK_Papier = ktrEntry.IK_Papier;
                            kITinfo.IsDAV = ktrEntry.IsDAV;
                            kITinfo.IsKTR = ktrEntry.IsKTR;
                            kITinfo.IsNetz = ktrEntry.IsNetz;
                            kITinfo.IsPapier = ktrEntry.IsPapier;
                            kITinfo.IsVKRP = ktrEntry.IsVKRP;
                            kITinfo.Kurzbezeichnung = ktrEntry.Kurzbezeichnung;
                            kITinfo.KV_Bezirk = ktrEntry.KV_Bezirk;
                            kITinfo.Name1 = ktrEntry.Name1;
                            kITinfo.Name2 = ktrEntry.Name2;
                        }
                        // A single commit stores the objects of both loops together; if either
                        // query throws, this line is never reached.
                        await unitOfWork.CommitChangesAsync();
                    }
                }
            }
            // Logged only after a successful commit, since any exception leaves the method before
            // this line.
            _logger.Debug("read kostentraegerinfo from ktr302 finished");
        }

        #endregion

        #region [Constructors]

        /// <summary>
        /// Starts with Identity compared against an empty-string parameter; OnUpdateFilter replaces
        /// this criterion later.
        /// </summary>
        public KostentraegerInfoContext(Session session)
            : base(session)
        {
            // Users cannot add entries; in the shown code KostentraegerInfo objects come only from
            // LoadEntitiesAsync.
            this.AllowNew = false;
            this.ContextType = typeof(KostentraegerInfo);
            this.FilterCriteria = CriteriaOperator.Parse("Identity = ?", string.Empty);
        }

        #endregion

        #region [Protected Overrides]

        /// <summary>
        /// A null criterion removes the restriction, so after any filter update every loaded
        /// KostentraegerInfo passes, whatever its state or validity dates.
        /// </summary>
        protected override void OnUpdateFilter()
        {
            this.FilterCriteria = null;
        }

        #endregion
    }
}
