using System;
using DevExpress.Xpo;
using sytevel.Common.SYREVAN.Daten.Stammdaten;

namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    /// <summary>
    /// The birthday of a person, stored in the DIMAIN table and read through IPerson as Geburtstag.
    /// </summary>
    public abstract partial class _Individual
    {
        private DateTime? birthday;

        [Persistent("Birthday"), DbType("date")]
        public DateTime? Birthday
        {
            get { return birthday; }
            set { SetPropertyValue("Birthday", ref birthday, value); }
        }

        DateTime? IPerson.Geburtstag
        {
            get { return this.Birthday; }
            set { this.Birthday = value; }
        }
    }
}
