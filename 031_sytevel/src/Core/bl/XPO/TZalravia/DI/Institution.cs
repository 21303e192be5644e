/*
 * Institution rows live in the parent table under ClassID 12 and add two name lines of 40 and 60
 * characters to _NoName. The caption combines both names with the user key. A private, unnamed
 * association collection links the institution to IN.CompanyPreferences.
 */
using System;

using DevExpress.Xpo;

using NLog;

using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.IN;

namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "12")]
    public class Institution : _NoName
    {
        string name1;
        string name2;

        public Institution(Session session)
            : base(session) {
                        
        }

        [Persistent("Name1"), Size(40)]
        public string Name1 {
            get { return name1; }
            set { SetPropertyValue<string>("Name1", ref name1, value); }
        }
        [Persistent("Name2"), Size(60)]
        public string Name2 {
            get { return name2; }
            set { SetPropertyValue<string>("Name2", ref name2, value); }
        }
        
        [Association]
        XPCollection<sytevel.Core.bl.XPO.TZalravia.IN.CompanyPreferences> IN_CompanyPreferences_DPSCs
        {
            get
            {
                return GetCollection<sytevel.Core.bl.XPO.TZalravia.IN.CompanyPreferences>(
                    "IN_CompanyPreferences_DPSCs");
            }
        }

        /// <summary>
        /// Trim only removes outer blanks. With Name1 "Clinic", Name2 null and UserKey "7", the
        /// result is "Clinic  (7)", keeping the two inner spaces.
        /// </summary>
        protected override string GetCaption()
        {
            return string.Format("{0} {1} ({2})", Name1, Name2, UserKey).Trim();
        }

        protected override string GetImageSourceString()
        {
            return "Images.Default.address_book.address_book";
        }
    }
}
