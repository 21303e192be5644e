/*
 * Abstract XPO base for persistent entities whose saving and deletion also reach the separate
 * location databases. OnSaving validates objects that are not deleted, then calls
 * LocationSerialize for existing objects, except in object-service-client sessions. OnDeleting
 * calls QueryDelete, OnEntityRemove and LocationRemove, except when the session's object layer is
 * a SerializableObjectLayerClient. Location deletion rules are held in a lazily built per-location
 * dictionary that OnBuildDeletionRules copies into the entity's internal deletion rule list.
 * Subclasses supply the class ID and fill in the empty virtual hooks.
 */
using DevExpress.Xpo;
using NLog;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Extensions;
using sytevel.Common.SYREVAN.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace sytevel.Core.bl.XPO.TZalravia.DB
{
    [NonPersistent]
    public abstract class DBNetEntity : DBEntity, ITZalraviaEntity, sytevel.Common.Core.Xpo.IEntity, ISupportLocationRemove, ISupportLocationDeletionsRules
    {
        #region ITZalraviaEntity

        public void OnEntityRemoveFromTZalravia()
        {
            OnEntityRemove();
        }

        #endregion

        #region BuildMetadata

        /// <summary>
        /// Registers a Required rule on Identity whose message names both the identity value and
        /// the runtime type of the failing object.
        /// </summary>
        public static new void BuildMetadata(XPMetadataBuilder<DBNetEntity> builder)
        {
            builder.Property(x => x.Identity)
                .Required(false, (p, x) =>
                {
                    return $"Das Objekt '{x.Identity}' vom Typ '{x.GetType()}' hat keine gültige Identität.";
                });
        }

        #endregion

        #region Konstruktoren

        public DBNetEntity(Session session)
            : base(session)
        {
        }

        #endregion

        #region ClassID

        /// <summary>
        /// Not stored: it is recomputed from the subclass's GetClassID on every read.
        /// </summary>
        [NonPersistent]
        public string ClassID
        {
            get
            {
                return GetClassID();
            }
        }

        protected abstract string GetClassID();

        #endregion

        #region Default

        protected override void Default()
        {
            base.Default();
        }

        #endregion

        #region OnSaving

        /// <summary>
        /// Deleted objects skip validation, so a delete is never blocked by invalid data.
        /// </summary>
        protected override void OnSaving()
        {
            if (!IsDeleted)
            {
                Validate();
            }

            // New objects are excluded, so only existing, non-deleted objects serialize location
            // data, and only outside an object-service-client session.
            if (!IsNewObject && !IsDeleted && !Session.IsObjectServiceClient())
            {
                LocationSerialize();
            }

            base.OnSaving();
            // This comes after base.OnSaving, so the object reports itself as unmodified once this
            // save pass has run, whatever the earlier steps changed.
            IsModified = false;
        }

        #endregion

        #region OnEntityRemove

        protected virtual void OnEntityRemove()
        {
        }

        #endregion

        #region OnBuildDeletedActions

        protected virtual void OnBuildDeletedActions()
        {
        }

        #endregion

        #region OnDeleting

        protected override void OnDeleting()
        {
            // On a client session backed by SerializableObjectLayerClient, all three removal steps
            // are skipped and only the base deletion runs.
            if (Session.ObjectLayer.IsInstanceOf(typeof(SerializableObjectLayerClient)) == false)
            {
                // QueryDelete runs first, before OnEntityRemove and LocationRemove touch anything.
                QueryDelete();
                OnEntityRemove();
                LocationRemove();
            }

            base.OnDeleting();
        }

        #endregion

        #region OnLocationUnSerialize

        protected virtual void LocationUnSerialize()
        {
        }

        #endregion

        #region OnLocationSerialize

        protected virtual void LocationSerialize()
        {
        }

        #endregion

        #region LocationRemove

        /// <summary>
        /// Public entry point that passes null as the key list; the base overload with the list
        /// does nothing.
        /// </summary>
        public void LocationRemove()
        {
            LocationRemove(null);
        }

        protected virtual void LocationRemove(List<string> locationUserKeys)
        {
        }

        #endregion

        #region GetDataLayer

        protected TZalraviaDataLayer GetDataLayer()
        {
            return Session.GetDataLayer<TZalraviaDataLayer>();
        }
        #endregion

        #region ILocationDeletionsRules

        /// <summary>
        /// Exposes the cached dictionary, building it on first access.
        /// </summary>
        ConcurrentDictionary<string, IList<IDeletionRule>> ISupportLocationDeletionsRules.GetLocationDeletionRules()
        {
            return BuildLocationDeletionRules();
        }

        #endregion

        #region IDeletionRules

        /// <summary>
        /// Null means the rules have not been built yet; ResetLocationDeletionRules sets it back to
        /// null so the next access rebuilds it.
        /// </summary>
        private ConcurrentDictionary<string, IList<IDeletionRule>> _locationDeletionRules;
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private ConcurrentDictionary<string, IList<IDeletionRule>> BuildLocationDeletionRules()
        {
            // The dictionary is built only once. OnBuildLocationDeletionRules is called once for
            // each identity returned by the data layer. After that, the same instance is returned
            // until it is reset.
            if (_locationDeletionRules == null)
            {
                _locationDeletionRules = new ConcurrentDictionary<string, IList<IDeletionRule>>();
                foreach (var location in GetDataLayer().GetLocationIdentities())
                {
                    OnBuildLocationDeletionRules(location);
                }
            }

            return _locationDeletionRules;
        }

        /// <summary>
        /// Baut die zu verwendenden LocationDeletionRules.
        /// </summary>
        protected virtual void OnBuildLocationDeletionRules(string locationIdentiy)
        {
        }

        /// <summary>
        /// Initialisiert die InternalDeletionRules, welche von 'GetDeletionRules' zurückgegeben werden.
        /// </summary>
        protected void ResetLocationDeletionRules()
        {
            // Clearing the cache alone would leave the internal list holding the old location
            // rules, so ResetDeletionRules is also called.
            _locationDeletionRules = null;
            ResetDeletionRules();
        }

        #endregion

        #region OnDelete

        /// <summary>
        /// Initialisiert die InternalDeletionRules, welche von 'GetDeletionRules' zurückgegeben werden.
        /// </summary>
        protected override void OnBuildDeletionRules()
        {
            base.OnBuildDeletionRules();
            // The entity must implement ISupportDeletionRulesInternal and return a non-null list.
            // Otherwise an InvalidOperationException is thrown before any rules are added.
            if (this.IsInstanceOf(typeof(ISupportDeletionRulesInternal)) == false)
            {
                var message = $"Das Objekt '{this}' vom Typ '{GetType()}' implementiert das Interface '{typeof(ISupportDeletionRulesInternal)}' nicht.";
                throw new InvalidOperationException(message);
            }

            var deletionRules = ((ISupportDeletionRulesInternal)this).GetDeletionRules();
            if (deletionRules == null)
            {
                var message = $"Das Objekt '{this}' vom Typ '{GetType()}' hat keine Auflistung für die Löschregeln.";
                throw new InvalidOperationException(message);
            }

            // Flattens the rules of every location into one list. Rules are added as they are,
            // with no check for duplicates.
            foreach (var rule in BuildLocationDeletionRules().Values)
            {
                foreach (var item in rule)
                {
                    deletionRules.Add(item);
                }
            }
        }

        /// <summary>
        /// Ergänzt den QueryDelete um eine Prüfung der Location-Abhängigkeiten.
        /// </summary>
        protected void LocationQueryDelete(string locationIdentity)
        {
            // A null or empty identity throws before the location rules are checked. The check
            // itself is the CheckObjectLocationDeletionRules extension.
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(locationIdentity, nameof(locationIdentity));
            this.CheckObjectLocationDeletionRules(locationIdentity);
        }

        #endregion

        #region IXPO

        /// <summary>
        /// The Common IEntity view returns the same Identity as DBEntity.
        /// </summary>
        string sytevel.Common.Core.Xpo.IEntity.Identity => base.Identity;

        #endregion
    }
}
