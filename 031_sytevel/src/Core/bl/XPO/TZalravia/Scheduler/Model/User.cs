/*
 * Maps the USER table, which holds a login name, two program entries and a UOID. Default gives a
 * new user fixed values for both program entries after the base defaults have run. The property
 * names differ from the columns, so queries and converters must use the mapped names.
 */
using System;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    [Persistent("USER")]
    public class User : SchedulerEntity
    {
        private string login;
        private string program00;
        private string program01;
        private string uoid;

        public User(Session session)
            : base(session)
        {
        }

        #region Persistent properties

        /// <summary>
        /// Login reads and writes the NAME column, up to 35 characters.
        /// </summary>
        [Persistent("NAME"), Size(35)]
        public string Login
        {
            get { return login; }
            set { SetPropertyValue(nameof(Login), ref login, value); }
        }

        [Persistent("PROGRAM_00"), Size(8)]
        public string Program00
        {
            get { return program00; }
            set { SetPropertyValue(nameof(Program00), ref program00, value); }
        }

        [Persistent("PROGRAM_01"), Size(8)]
        public string Program01
        {
            get { return program01; }
            set { SetPropertyValue(nameof(Program01), ref program01, value); }
        }

        [Persistent("UOID"), Size(12)]
        public string UOID
        {
            get { return uoid; }
            set { SetPropertyValue(nameof(UOID), ref uoid, value); }
        }

        #endregion Persistent properties

        #region Overrides

        protected override void Default()
        {
            try
            {
                base.Default();

                // Assigned after base.Default, so these two values replace any the base sets. Both
                // fit within the size-8 columns.
                Program00 = "xMig";
                Program01 = "xTop";
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion Overrides
    }
}
