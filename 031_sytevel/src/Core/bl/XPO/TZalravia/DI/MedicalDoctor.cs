/*
 * Persists medical doctors as a subtype of Individual under ClassID 1112. Each has nine-character
 * reference and institution numbers, two name lines, a specialty and a default flag. Stamp
 * assembles these with the inherited title, name, address and telephone values into a multi-line
 * text block. Private association collections tie the doctor to invoice cases, to patients whose
 * Doctor it is, and to single permissions as transit doctor. MedicalDoctorContext lists only
 * active doctors.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Linq.Expressions;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;

using NLog;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia;
using sytevel.Core.bl.XPO.TZalravia.CR;
using sytevel.Core.bl.XPO.TZalravia.IN;

namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "1112")]
    public class MedicalDoctor : Individual
    {
        string doctorsNo;
        string name1;
        string name2;
        string specialty;
        string mdInstitutionNo;
        bool? defaultDoctor;

        public MedicalDoctor(Session session)
            : base(session)
        {

        }

        /// <summary>
        /// Doctors reference number (Arztreferenznummer)
        /// </summary>
        [Persistent, Size(9)]
        public string DoctorsNo
        {
            get { return doctorsNo; }
            set { SetPropertyValue<string>("DoctorsNo", ref doctorsNo, value); }
        }

        [Persistent,Size(35)]
        public string Name1
        {
            get { return name1; }
            set
            {
                SetPropertyValue<string>("Name1", ref name1, value); 
            }
        }
        
        [Persistent,Size(60)]
        public string Name2
        {
            get { return name2; }
            set { SetPropertyValue<string>("Name2", ref name2, value); }
        }

        [Persistent,Size(35)]
        public string Specialty
        {
            get { return specialty; }
            set { SetPropertyValue<string>("Specialty", ref specialty, value); }
        }

        [Persistent, Size(9)]
        public string MDInstitutionNo
        {
            get { return mdInstitutionNo; }
            set { SetPropertyValue<string>("MDInstitutionNo", ref mdInstitutionNo, value); }
        }

        /// <summary>
        /// The property is named DefaultDoctor, but its column is DefaultCompany.
        /// </summary>
        [Persistent("DefaultCompany")]
        public bool? DefaultDoctor {
            get { return defaultDoctor; }
            set { SetPropertyValue<bool?>("DefaultDoctor", ref defaultDoctor, value); }
        }

        /// <summary>
        /// Each part is added only when non-empty and ends with Environment.NewLine, so the text
        /// always ends in a line break and is empty when every part is missing. For example, Title
        /// "Dr.", no first name, Lastname "Roe", Zip "12345" and no City give the lines "Dr.  Roe"
        /// and "12345". Trim removes only outer blanks, so the gap left by the missing first name
        /// stays.
        /// </summary>
        [NonPersistent]
        public string Stamp
        {
            get
            {
                string name = string.Empty;

                if (!string.IsNullOrEmpty(Title) || !string.IsNullOrEmpty(Firstname) || !string.IsNullOrEmpty(Lastname))
                {
                    name = name + string.Format("{0} {1} {2}", Title, Firstname, Lastname).Trim() + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(Specialty))
                {
                    name = name + Specialty + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(Name1))
                {
                    name = name + Name1 + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(Name2))
                {
                    name = name + Name2 + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(Street))
                {
                    name = name + Street + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(Zip) || !string.IsNullOrEmpty(City))
                {
                    name = name + string.Format("{0} {1}", Zip, City).Trim() + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(Telephone))
                {
                    name = name + Telephone + Environment.NewLine;
                }

                // The institution and doctor numbers get the fixed labels BSNR and LANR in front.
                if (!string.IsNullOrEmpty(MDInstitutionNo))
                {
                    name = name + string.Format("BSNR: {0}", MDInstitutionNo) + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(DoctorsNo))
                {
                    name = name + string.Format("LANR: {0}", DoctorsNo) + Environment.NewLine;
                }

                return name;
            }
        }
        
        [Association]
        XPCollection<sytevel.Core.bl.XPO.TZalravia.IC._InvoiceCase> _MedicalDoctorOfCollection
        {
            get { return GetCollection<sytevel.Core.bl.XPO.TZalravia.IC._InvoiceCase>("_MedicalDoctorOfCollection"); }
        }

        [Association]
        XPCollection<Patient> _DoctorOfCollection
        {
            get { return GetCollection<Patient>("_DoctorOfCollection"); }
        }

        /// <summary>
        /// This is a named association, so the name must match the attribute on the
        /// IC._SinglePermission side.
        /// </summary>
        [Association("ICSinglePermission-TransitDoctors")]
        XPCollection<sytevel.Core.bl.XPO.TZalravia.IC._SinglePermission> _TransitDoctorOfCollection
        {
            get { return GetCollection<sytevel.Core.bl.XPO.TZalravia.IC._SinglePermission>("_TransitDoctorOfCollection"); }
        }

        protected override string GetImageSourceString()
        {
            return "Images.Default.misc.health";
        }
    }

    /// <summary>
    /// Lists doctors whose IsInactive is false and sets AllowNew to false. The starting criterion
    /// compares Identity with an empty string until OnUpdateFilter sets FilterCriteria to null.
    /// </summary>
    [NonPersistent]
    public class MedicalDoctorContext : FilteredEntityContext<MedicalDoctor>
    {
        public MedicalDoctorContext(Session session)
            : base(session)
        {
            Query = (from m in new XPQuery<MedicalDoctor>(Session)
                     where m.IsInactive == false
                     select m);

            AllowNew = false;
            ContextType = typeof(MedicalDoctor);
            FilterCriteria = CriteriaOperator.Parse("Identity = ?", string.Empty);
        }

        protected override void OnUpdateFilter()
        {
            FilterCriteria = null;
        }
    }
}
