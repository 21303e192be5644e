/*
 * Abstract persistent base for user types, mapped to the UMUSER table, with login, password and
 * PIN each limited to 15 characters and a link to an individual. Its location overrides keep a
 * Scheduler.Model.User with the same UOID in each location database. LocationSerialize creates or
 * updates those copies and then calls LocationRemove for a second set of locations, which deletes
 * the copies there. Each location is handled in its own unit of work and transaction.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace sytevel.Core.bl.XPO.TZalravia.UM
{
    [Persistent("UMUSER")]
    [DBObjectType(ClassID = "91")]
    public abstract class _User : DBEntity
    {
        private string password;
        private string login;
        private string pin;
        private DI._Individual individual;

        public _User(Session session) : base(session)
        {
        }

        #region Properties

        [Persistent(nameof(Password)), Size(15)]
        public string Password { get => password; set => SetPropertyValue(nameof(Password), ref password, value); }

        [Persistent(nameof(Login)), Size(15)]
        public string Login { get => login; set => SetPropertyValue(nameof(Login), ref login, value); }

        [Persistent(nameof(Pin)), Size(15)]
        public string Pin { get => pin; set => SetPropertyValue(nameof(Pin), ref pin, value); }

        [Association()]
        public DI._Individual Individual { get => individual; set => SetPropertyValue(nameof(Individual), ref individual, value); }

        #endregion

        protected override void LocationSerialize()
        {
            base.LocationSerialize();

            // A failure rolls back only the current location and rethrows, which ends the loop;
            // locations already committed keep their changes.
            foreach (var locationIdentity in GetDataLayer().GetLocationIdentities(this, true))
            {
                using (var unitOfWork = GetDataLayer().GetLocationUnitOfWorkById(locationIdentity))
                {
                    try
                    {
                        unitOfWork.BeginTransaction();

                        // Matched by UOID, not by login, so a changed login updates the existing
                        // copy instead of adding a new one.
                        var user = new XPQuery<Scheduler.Model.User>(unitOfWork).Where(entity => entity.UOID == this.UOID).FirstOrDefault();

                        if (user == null)
                        {
                            user = new Scheduler.Model.User(unitOfWork);
                            user.UOID = this.UOID;
                        }

                        user.Login = this.Login;

                        unitOfWork.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        unitOfWork.RollbackTransaction();

                        throw;
                    }
                }
            }

            // The locations returned for false are cleaned up only after all updates have
            // committed.
            var locationIdentities = GetDataLayer().GetLocationIdentities(this, false);

            LocationRemove(locationIdentities);
        }

        /// <summary>
        /// A null list means the locations returned for true, the same set that LocationSerialize
        /// updates; with an empty list the loop below does nothing. The base removal runs before
        /// the per-location deletes.
        /// </summary>
        protected override void LocationRemove(List<string> locationIdentities)
        {
            if (locationIdentities == null)
            {
                locationIdentities = GetDataLayer().GetLocationIdentities(this, true);
            }

            base.LocationRemove(locationIdentities);

            foreach (var locationIdentity in locationIdentities)
            {
                using (var unitOfWork = GetDataLayer().GetLocationUnitOfWorkById(locationIdentity))
                {
                    // Runs before BeginTransaction, outside the transaction below.
                    this.LocationQueryDelete(locationIdentity);

                    try
                    {
                        unitOfWork.BeginTransaction();

                        // Deletes every copy with this UOID, not just the first.
                        foreach (var user in new XPQuery<Scheduler.Model.User>(unitOfWork).Where(user => user.UOID == this.UOID))
                        {
                            user.Delete();
                        }

                        unitOfWork.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        unitOfWork.RollbackTransaction();

                        throw;
                    }
                }
            }
        }
    }
}
