/*
 * Offers the same identity, AllowNew and ContextType surface as EntityContext, but exposes an
 * IEntityBindingList that derived classes fill instead of an instant feedback source. The Refresh
 * and OnUpdateFilter hooks are empty by default. OnContextSourceEntityChanged forwards to
 * OnUpdateFilter, so an override can rebuild Collection for the new source entity.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

using System;
using System.Xml.Serialization;

using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo.Collections;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Common.Core.Xpo
{
    [NonPersistent]
    public abstract partial class NonPersistentEntityContext<TEntity>
        :
        NonPersistentBaseEntity,
        INonPersistentEntityContext<TEntity>
        where TEntity : class, IEntity
    {
        public NonPersistentEntityContext(Session session)
            :
            base(session)
        {
            AllowNew = false;

            ContextType = typeof(TEntity);
        }

        /// <summary>
        /// Only this class can change the identity. AfterConstruction sets it to the runtime type's
        /// full name when it is empty, without raising a change notification.
        /// </summary>
        [Key]
        [XmlIgnore]
        [Persistent("Identity"), Size(SizeAttribute.Unlimited)]
        public string Identity { get => identity; private set => SetPropertyValue(nameof(Identity), ref identity, value); }
        private string identity;

        /// <summary>
        /// Stays null until a derived class assigns it, and EntityCollection hands out this same
        /// reference.
        /// </summary>
        [NonPersistent]
        public IEntityBindingList<TEntity> Collection { get; protected set; }

        [NonPersistent]
        public IEntity ContextSourceEntity { get => contextSourceEntity; set => SetPropertyValue(nameof(ContextSourceEntity), ref contextSourceEntity, value); }
        private IEntity contextSourceEntity;

        protected void OnContextSourceEntityChanged()
        {
            OnUpdateFilter();
        }

        public override string GetIdentity()
        {
            return Identity;
        }

        public virtual void Refresh()
        {
            ;
        }

        protected virtual void OnUpdateFilter()
        {
            ;
        }

        public override void AfterConstruction()
        {
            if (string.IsNullOrEmpty(identity))
            {
                identity = GetType().FullName;
            }

            base.AfterConstruction();
        }

        public bool AllowNew { get; protected set; }

        public Type ContextType { get; protected set; }

        object IEntityContext.EntityCollection { get => Collection; }

        bool IEntityContext.HasFilter { get => false; }

        event ObjectChangeEventHandler IEntity.Changed
        {
            add => Changed += value;
            remove => Changed -= value;
        }
    }
}
