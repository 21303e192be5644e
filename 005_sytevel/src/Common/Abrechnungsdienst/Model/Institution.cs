/*
 * Stores one institution record with DevExpress XPO. Each property maps to a column named in
 * Persistent and writes through SetPropertyValue, so the Session tracks changes and saves them on
 * commit. Unlike Company, it has no associations and no FibuExport labels.
 */
using DevExpress.Xpo;
using sytevel.Common.Abrechnungsdienst.Attributes;

namespace sytevel.Common.Abrechnungsdienst.Model
{
    [Persistent("Institution")]
    public class Institution : Core.Xpo.DBEntity
    {
        private string institutionNo;
        private string caption;
        private string name2;
        private string street;
        private string zip;
        private string city;
        private string phone;
        private string debitorInstitutionNo;
        private bool isDeliveryInstitution;
        private string deliveryInstitutionNo;

        public Institution(Session session) : base(session) { }

        /// <summary>
        /// Limited to nine characters, like DebitorInstitutionNo and DeliveryInstitutionNo. No
        /// attribute here makes the value unique.
        /// </summary>
        [Persistent("InstitutionNo")]
        [Size(9)]
        public string InstitutionNo
        {
            get { return institutionNo; }
            set { SetPropertyValue(nameof(InstitutionNo), ref institutionNo, value); }
        }

        [Persistent("Caption")]
        [Size(50)]
        public string Caption
        { 
            get { return caption; }
            set { SetPropertyValue(nameof(Caption), ref caption, value); }
        }

        [Persistent("Name2")]
        [Size(50)]
        public string Name2
        {
            get { return name2; }
            set { SetPropertyValue(nameof(Name2), ref name2, value); }
        }

        [Persistent("Street")]
        [Size(50)]
        public string Street
        {
            get { return street; }
            set { SetPropertyValue(nameof(Street), ref street, value); }
        }

        /// <summary>
        /// Allows 10 characters, two more than Company.Zip. A value copied from here into a Company
        /// can exceed that column's limit.
        /// </summary>
        [Persistent("ZIP")]
        [Size(10)]
        public string Zip
        {
            get { return zip; }
            set { SetPropertyValue(nameof(Zip), ref zip, value); }
        }

        [Persistent("City")]
        [Size(50)]
        public string City
        {
            get { return city; }
            set { SetPropertyValue(nameof(City), ref city, value); }
        }

        [Persistent("Phone")]
        [Size(50)]
        public string Phone
        {
            get { return phone; }
            set { SetPropertyValue(nameof(Phone), ref phone, value); }
        }

        [Persistent("DebitorInstitutionNo")]
        [Size(9)]
        public string DebitorInstitutionNo
        {
            get { return debitorInstitutionNo; }
            set { SetPropertyValue(nameof(DebitorInstitutionNo), ref debitorInstitutionNo, value); }
        }

        /// <summary>
        /// Not nullable, so it defaults to false and is never null, unlike the nullable flags on
        /// Company.
        /// </summary>
        [Persistent("IsDeliveryInstitution")]
        public bool IsDeliveryInstitution
        {
            get { return isDeliveryInstitution; }
            set { SetPropertyValue(nameof(IsDeliveryInstitution), ref isDeliveryInstitution, value); }
        }

        /// <summary>
        /// Set independently of IsDeliveryInstitution. Nothing in this class keeps the two
        /// consistent.
        /// </summary>
        [Persistent("DeliveryInstitutionNo")]
        [Size(9)]
        public string DeliveryInstitutionNo
        {
            get { return deliveryInstitutionNo; }
            set { SetPropertyValue(nameof(DeliveryInstitutionNo), ref deliveryInstitutionNo, value); }
        }
    }
}
