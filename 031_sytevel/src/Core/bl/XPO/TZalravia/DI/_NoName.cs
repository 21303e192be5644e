/*
 * Defines the abstract persistent base for person-like records in DIMAIN: name, contact and
 * address fields, gender and salutation enums, and links to price group, company, payer, group
 * leader and a root folder. Default fills a new record with a price group, an active flag, neutral
 * enums, itself as payer and a fresh Cabinet folder. OnPropertyChanged keeps Sex and
 * AdressSalutation in step, and the Cabinet setter keeps the folder's Parent pointing back. The
 * KeyCard setter goes through SetKeyCard, which first takes that key card away from another
 * record. The IAdresse members map German-named address fields onto the English properties.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

using sytevel.Common.SYREVAN.Daten.Stammdaten;
using RootFolder = sytevel.Core.bl.XPO.TZalravia.OF.RootFolder;
using DBEntity = sytevel.Core.bl.XPO.TZalravia.DB.DBEntity;
using Group = sytevel.Core.bl.XPO.TZalravia.RS.Group;
using Sex = sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.Sex;
using AdressSalutation = sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.AdressSalutation;
using Salutation = sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.Salutation;
using SytevelXpUnitOfWork = sytevel.Common.Core.Xpo.XPUnitOfWork;
using XPDIAttributes = sytevel.Common.Core.Xpo.Attributes;
using OneToOne = sytevel.Core.bl.XPO.TZalravia.Attributes.DBOneToOneAssociationAttribute;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    [DevExpress.Xpo.Persistent(@"DIMAIN")]
    [DBObjectType(ClassID = "1")]
    public abstract class _NoName : DBEntity, IAdresse
    {
        /// <summary>
        /// Carries the DBSet marker for the foreign-system key set with index 1 and starts as an
        /// empty string.
        /// </summary>
        [DBSet("FOREIGNSYSTEMKEYSET", 1)]
        protected string? foreignSystemKeySetDummy = string.Empty;

        public _NoName(Session session) : base(session)
        {

        }

        /// <summary>
        /// Runs the base defaults first, then fills in whatever is still missing on a new record. A
        /// PriceGroup that is already set is kept as it is.
        /// </summary>
        protected override void Default()
        {
            try
            {
                base.Default();
                if (PriceGroup == null)
                {
                    var priceGroups = new XPQuery<Group>(Session);
                    // First choice is a group flagged IsDefaultGroup. If several groups are
                    // flagged, the first one the query returns wins.
                    Group? pg = priceGroups.Where(group => group.IsDefaultGroup == true).FirstOrDefault();
                    if (pg != null)
                    {
                        PriceGroup = pg;
                    }
                    else
                    {
                        // Fallback without ordering, so any first group the database returns is
                        // used. With no groups at all, PriceGroup stays null.
                        pg = priceGroups.Take(1).FirstOrDefault();
                        if (pg != null)
                        {
                            PriceGroup = pg;
                        }
                    }
                }
                IsInactive = false;
                // Setting Sex to None triggers OnPropertyChanged, which already forces
                // AdressSalutation to None. The next line therefore assigns the value it already
                // has.
                this.Sex = Sex.None;
                this.AdressSalutation = AdressSalutation.None;
                this.Salutation = Salutation.Default;
                // A new record pays for itself. The inverse side of this link is
                // _PayMasterOfCollection.
                this.PayMaster = this;
                // The initializer sets Parent directly as well as through the Cabinet setter. This
                // covers the case where the setter returns early while IsLoading is true.
                this.Cabinet = new RootFolder(Session) { Caption = @"Root", Parent = this };

            }
            catch (System.Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Base handling runs first so the change is recorded before Sex and AdressSalutation are
        /// adjusted against each other.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnPropertyChanged(propertyName, oldValue, newValue);

            if (propertyName == "Sex")
            {
                // None or Divers always clears the address salutation. Female or Male only
                // switches a salutation that is already set. Example: Sex becomes Female while
                // AdressSalutation is Male, so it turns Female. If AdressSalutation is None, it
                // stays None.
                if (Sex == Sex.None)
                    this.AdressSalutation = AdressSalutation.None;
                else if (Sex == Sex.Divers)
                    this.AdressSalutation = AdressSalutation.None;
                else if (Sex == Sex.Female && AdressSalutation != AdressSalutation.None)
                    this.AdressSalutation = AdressSalutation.Female;
                else if (Sex == Sex.Male && AdressSalutation != AdressSalutation.None)
                    this.AdressSalutation = AdressSalutation.Male;
            }
            else  if (propertyName == "AdressSalutation")
            {
                // Only Female and Male feed back into Sex. Any other salutation leaves Sex
                // untouched. Setting Female here sets Sex to Female, and that change re-enters the
                // Sex branch, which assigns the Female salutation the record already has.
                if (AdressSalutation == AdressSalutation.Female)
                    this.Sex = Sex.Female;
                else if (AdressSalutation == AdressSalutation.Male)
                    this.Sex = Sex.Male;
            }
        }


        private string? firstname;
        [XPDIAttributes.DSGVOExportAttribute(@"Vorname")]
        [Persistent(@"Firstname"), Size(35)]
        public string? Firstname
        {
            get { return firstname; }
            set { SetPropertyValue(@"Firstname", ref firstname, value); }
        }

        private string? lastname;
        [XPDIAttributes.DSGVOExportAttribute(@"Nachname")]
        [Persistent(@"Lastname"), Size(35)]
        public string? Lastname
        {
            get { return lastname; }
            set { SetPropertyValue(@"Lastname", ref lastname, value); }
        }

        /// <summary>
        /// The private setter means only code inside this class can assign it. The column allows 70
        /// characters against 35 for Firstname.
        /// </summary>
        private string? normalizedFirstname;
        [Persistent(@"NormalizedFirstname"), Size(70)]
        public string? NormalizedFirstname
        {
            get { return normalizedFirstname; }
            private set { SetPropertyValue(@"NormalizedFirstname", ref normalizedFirstname, value); }
        }

        private string? normalizedLastname;
        [Persistent(@"NormalizedLastname"), Size(70)]
        public string? NormalizedLastname
        {
            get { return normalizedLastname; }
            private set { SetPropertyValue(@"NormalizedLastname", ref normalizedLastname, value); }
        }

        private string? title;
        [XPDIAttributes.DSGVOExportAttribute(@"Titel")]
        [Persistent(@"Title"), Size(15)]
        public string? Title
        {
            get { return title; }
            set { SetPropertyValue(@"Title", ref title, value); }
        }

        private string? userKey;
        [Persistent(@"UserKey"), Size(10)]
        public string? UserKey
        {
            get => userKey;
            set => SetPropertyValue(@"UserKey", ref userKey, value);
        }

        /// <summary>
        /// The real KeyCard column sits behind this private property, so every write has to pass
        /// through SetKeyCard.
        /// </summary>
        private string? keyCard;
        [Persistent(@"KeyCard"), Size(10)]
        private string? PersistentKeyCard
        {
            get => keyCard;
            set => SetPropertyValue(@"KeyCard", ref keyCard, value);
        }
        /// <summary>
        /// The alias lets queries filter on KeyCard, as SetKeyCard does, while they actually
        /// evaluate the PersistentKeyCard column.
        /// </summary>
        [PersistentAlias(@"PersistentKeyCard")]
        public string? KeyCard
        {
            get => PersistentKeyCard;
            set
            {
                SetKeyCard(value);
                // The notification for KeyCard is raised only after SetKeyCard has stored the
                // value.
                base.OnChanged("KeyCard");
            }
        }


        private string? city;

        [XPDIAttributes.DSGVOExportAttribute(@"Ort")]
        [Persistent(@"City"), Size(35)]
        public string? City
        {
            get { return city; }
            set { SetPropertyValue(@"City", ref city, value); }
        }

        private string? country;
        [XPDIAttributes.DSGVOExportAttribute(@"Land")]
        [Persistent(@"Country"), Size(3)]
        public string? Country
        {
            get { return country; }
            set { SetPropertyValue(@"Country", ref country, value); }
        }

        private string? email;

        [XPDIAttributes.DSGVOExportAttribute(@"Email")]
        [Persistent(@"Email"), Size(65)]
        public string? Email
        {
            get { return email; }
            set { SetPropertyValue(@"Email", ref email, value); }
        }

        private string? street;
        [XPDIAttributes.DSGVOExportAttribute(@"Strasse")]
        [Persistent(@"Street"), Size(35)]
        public string? Street
        {
            get { return street; }
            set { SetPropertyValue(@"Street", ref street, value); }
        }

        private string? telefax;

        [XPDIAttributes.DSGVOExportAttribute(@"Fax")]
        [Persistent(@"Telefax"), Size(25)]
        public string? Telefax
        {
            get { return telefax; }
            set { SetPropertyValue(@"Telefax", ref telefax, value); }
        }

        private string? telephone;
        [XPDIAttributes.DSGVOExportAttribute(@"Telefon")]
        [Persistent(@"Telephone"), Size(25)]
        public string? Telephone
        {
            get { return telephone; }
            set { SetPropertyValue(@"Telephone", ref telephone, value); }
        }

        private string? zip;
        [XPDIAttributes.DSGVOExportAttribute(@"Postleitzahl")]
        [Persistent(@"Zip"), Size(8)]
        public string? Zip
        {
            get { return zip; }
            set { SetPropertyValue(@"Zip", ref zip, value); }
        }

        private string? businessPhone;
        [XPDIAttributes.DSGVOExportAttribute(@"Geschäftlich")]
        [Persistent(@"BusinessPhone"), Size(25)]
        public string? BusinessPhone
        {
            get { return businessPhone; }
            set { SetPropertyValue(@"BusinessPhone", ref businessPhone, value); }
        }


        private string? cellPhone;
        [XPDIAttributes.DSGVOExportAttribute(@"Mobil")]
        [Persistent(@"CellPhone"), Size(25)]
        public string? CellPhone
        {
            get { return cellPhone; }
            set { SetPropertyValue(@"CellPhone", ref cellPhone, value); }
        }


        private string? internet;
        [XPDIAttributes.DSGVOExportAttribute(@"Internetseite")]
        [Persistent(@"Internet"), Size(65)]
        public string? Internet
        {
            get { return internet; }
            set { SetPropertyValue(@"Internet", ref internet, value); }
        }


        /// <summary>
        /// Nullable. Default sets it to false, and CompanyContext filters with IsInactive == false,
        /// which excludes null.
        /// </summary>
        private bool? isInactive;
        [Persistent(@"Inactive")]
        public bool? IsInactive
        {
            get { return isInactive; }
            set { SetPropertyValue(@"IsInactive", ref isInactive, value); }
        }

        private Sex sex;
        [XPDIAttributes.DSGVOExportAttribute(@"Geschlecht")]
        [DevExpress.Xpo.Persistent(@"Sex")]
        public Sex Sex
        {
            get { return sex; }
            set { SetPropertyValue(@"Sex", ref sex, value); }
        }


        private AdressSalutation adressSalutation;
        [DevExpress.Xpo.Persistent(@"AdressSalutation")]
        public AdressSalutation AdressSalutation
        {
            get { return adressSalutation; }
            set { SetPropertyValue(@"AdressSalutation", ref adressSalutation, value); }
        }


        private Salutation salutation;
        [DevExpress.Xpo.Persistent(@"Salutation")]
        public Salutation Salutation
        {
            get { return salutation; }
            set { SetPropertyValue(@"Salutation", ref salutation, value); }
        }


        /// <summary>
        /// Self-referencing link, paired through its association name with _PayMasterOfCollection
        /// on the referenced record.
        /// </summary>
        [DevExpress.Xpo.ExplicitLoading]
        [DevExpress.Xpo.Association(@"DINoName-PayMasters")]
        public _NoName? PayMaster
        {
            get { return payMaster; }
            set { SetPropertyValue(@"PayMaster", ref payMaster, value); }
        }
        private _NoName? payMaster;

        /// <summary>
        /// Together with GroupMembers below, this forms one association: setting GroupLeader adds
        /// this record to the leader's GroupMembers.
        /// </summary>
        [DevExpress.Xpo.ExplicitLoading]
        [DevExpress.Xpo.Association(@"DINoName-GroupMembers")]
        public _NoName? GroupLeader
        {
            get { return groupLeader; }
            set { SetPropertyValue(@"GroupLeader", ref groupLeader, value); }
        }
        private _NoName? groupLeader;

        [DevExpress.Xpo.Association(@"DINoName-GroupMembers"), DBSet("GROUPMEMBERSET", 0)]
        public XPCollection<_NoName> GroupMembers
        {
            get { return GetCollection<_NoName>(@"GroupMembers"); }
        }

        /// <summary>
        /// This private collection and the ones after it form the collection ends of associations
        /// whose reference ends sit in the named IN, IC and CS classes.
        /// </summary>
        [DevExpress.Xpo.Association]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.IN._Document> _INDocuments
        {
            get { return GetCollection<sytevel.Core.bl.XPO.TZalravia.IN._Document>(@"_INDocuments"); }
        }

        [DevExpress.Xpo.Association]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.IC._InvoiceCase> _Cases
        {
            get { return GetCollection<sytevel.Core.bl.XPO.TZalravia.IC._InvoiceCase>(@"_Cases"); }
        }

        [DevExpress.Xpo.Association]
        private XPCollection<CS.Salary> _PaymasterCollectionOfSalaries
        {
            get { return GetCollection<CS.Salary>(@"_PaymasterCollectionOfSalaries"); }
        }

        [DevExpress.Xpo.Association(@"ICInvoiceCase-Initiators")]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.IC._InvoiceCase> _InitiatorOfCollection
        {
            get { return GetCollection<sytevel.Core.bl.XPO.TZalravia.IC._InvoiceCase>("_InitiatorOfCollection"); }
        }

        [DevExpress.Xpo.Association(@"DINoName-PayMasters")]
        private XPCollection<_NoName> _PayMasterOfCollection
        {
            get { return GetCollection<_NoName>("_PayMasterOfCollection"); }
        }

        [DevExpress.Xpo.Association(@"INDocument_Receivers")]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.IN._Document> _ReceiverOfCollection
        {
            get { return GetCollection<sytevel.Core.bl.XPO.TZalravia.IN._Document>("_ReceiverOfCollection"); }
        }

        [DevExpress.Xpo.Association(@"INDocument_Senders")]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.IN._Document> _SenderOfCollection
        {
            get { return GetCollection<sytevel.Core.bl.XPO.TZalravia.IN._Document>("_SenderOfCollection"); }
        }

        [DevExpress.Xpo.Association(@"ICLinearCase-CopyInvoiceTo")]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.IC._LinearCase> _CopyInvoiceToOfCollection
        {
            get { return GetCollection<sytevel.Core.bl.XPO.TZalravia.IC._LinearCase>("_CopyInvoiceToOfCollection"); }
        }

        [DevExpress.Xpo.Association(@"ICLinearCase-PermissionBy")]
        private XPCollection<sytevel.Core.bl.XPO.TZalravia.IC._LinearCase> _PermissionByOfCollection
        {
            get { return GetCollection<sytevel.Core.bl.XPO.TZalravia.IC._LinearCase>("_PermissionByOfCollection"); }
        }

        /// <summary>
        /// Holds a one-to-one folder owned by this record. The setter keeps the folder's Parent
        /// consistent with this property.
        /// </summary>
        [XPDIAttributes.DSGVOExportAttribute(@"Ablage")]
        [DevExpress.Xpo.ExplicitLoading]
        [OneToOne]
        public RootFolder Cabinet
        {

            get { return cabinet; }
            set
            {
                // Assigning the same folder again returns at once and raises no change.
                if (cabinet == value) return;
                var oldValue = cabinet;
                cabinet = value;
                // While the object is loading from the database, only the field is assigned. No
                // Parent fixups and no change notification happen.
                if (IsLoading) return;
                if (oldValue != null)
                {
                    // The old folder is detached only if it still points to this record, so a
                    // folder already moved elsewhere keeps its new parent.
                    if (oldValue.Parent == this) oldValue.Parent = null;
                }
                if (cabinet != null) cabinet.Parent = this;
                base.OnChanged("Cabinet");
            }

        }
        /// <summary>
        /// The field is nullable even though the property is declared non-null. Before Default runs
        /// or a value loads, Cabinet can return null.
        /// </summary>
        private RootFolder? cabinet;


        /// <summary>
        /// ExplicitLoading marks the reference for separate loading. Default fills it from the
        /// groups in the session.
        /// </summary>
        [DevExpress.Xpo.ExplicitLoading]
        [DevExpress.Xpo.Association]
        public Group PriceGroup
        {
            get { return priceGroup; }
            set { SetPropertyValue(@"PriceGroup", ref priceGroup, value); }
        }
        private Group? priceGroup;

        [DevExpress.Xpo.ExplicitLoading]
        [DevExpress.Xpo.Association]
        public Company Company
        {
            get { return company; }
            set { SetPropertyValue(@"Company", ref company, value); }
        }
        private Company? company;

        [DevExpress.Xpo.Association("CSCommissionProfile-Payee")]
        private XPCollection<CS.CommissionProfile> _PayeeCollectionOfCSCommissionProfile
        {
            get { return GetCollection<CS.CommissionProfile>(@"_PayeeCollectionOfCSCommissionProfile"); }
        }


        protected override string GetCaption()
        {
           // Null parts format as empty text, and Trim removes only outer spaces. Example:
           // Lastname L, Firstname F and UserKey K give "L, F (K)". With all three null the result
           // is ", ()".
           return string.Format(@"{0}, {1} ({2})", Lastname, Firstname,UserKey).Trim();
        }

        protected override string? GetImageSourceString()
        {
            return "Images.Default.user_symbol.user_unknown";
        }

        /// <summary>
        /// These explicit members forward to the English properties, so writes through IAdresse use
        /// the same setters and change notifications.
        /// </summary>
        string? IAdresse.Strasse { get => Street; set => Street = value; }
        string? IAdresse.Plz { get => Zip; set => Zip = value; }
        string? IAdresse.Ort { get => City; set => City = value; }
        string? IAdresse.Land { get => Country; set => Country = value; }
        string? IAdresse.Telefon { get => Telephone; set => Telephone = value; }
        string? IAdresse.Fax { get => Telefax; set => Telefax = value; }
        string? IAdresse.Mobil { get => CellPhone; set => CellPhone = value; }
        string? IAdresse.Geschaeftlich { get => BusinessPhone; set => BusinessPhone = value; }
        string? IAdresse.EMail { get => Email; set => Email = value; }

        /// <summary>
        /// Keeps a key card on at most one record by taking it away from an earlier holder before
        /// storing it here. Null or empty values skip the lookup and are stored directly.
        /// </summary>
        private void SetKeyCard(string? keyCardValue)
        {
            try
            {
                if (!string.IsNullOrEmpty(keyCardValue))
                {
                    // A separate unit of work on the same data layer commits the clearing at once.
                    // That commit is independent of when, or whether, this object's own session
                    // saves.
                    using var unitOfWork = new SytevelXpUnitOfWork(Session.DataLayer);
                    // Only the first matching record is cleared. Any further records with the same
                    // value keep it.
                    var noname = new XPQuery<_NoName>(unitOfWork).Where(noname => noname.KeyCard == keyCardValue).FirstOrDefault();
                    if (noname != null)
                    {
                        // This goes through the public setter with an empty value. SetKeyCard then
                        // skips the lookup and just stores the empty string, so there is no
                        // recursion.
                        noname.KeyCard = string.Empty;
                        unitOfWork.CommitChanges();
                    }
                }
                // Stored after the lookup and commit, so a failure there leaves this record's key
                // card unchanged.
                PersistentKeyCard = keyCardValue;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}
