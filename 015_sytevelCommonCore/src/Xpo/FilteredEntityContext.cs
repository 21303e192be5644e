/*
 * Adds filtering driven by a source entity on top of EntityContext. OnContextSourceEntityChanged
 * and the public UpdateFilter both run the abstract OnUpdateFilter, where derived classes set
 * their filter, and these contexts report HasFilter as true. The in-memory variant sends every
 * session the base class obtains, through both the IXPSessionProvider cast and CreateUnitOfWork,
 * to the default database's in-memory data layer.
 */
using NLog;
using System.Xml.Serialization;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.Data.Filtering;

using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo.Collections;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Extensions;
using DevExpress.Xpo.Helpers;

namespace sytevel.Common.Core.Xpo
{
    public abstract class FilteredEntityContext<TEntity>
        :
        EntityContext<TEntity>,
        IFilteredEntityContext
        where TEntity : class, IEntity
    {
        public FilteredEntityContext(Session session)
            :
            base(session)
        {
            ;
        }

        [NonPersistent]
        public IEntity ContextSourceEntity { get => contextSourceEntity; set => SetPropertyValue(nameof(ContextSourceEntity), ref contextSourceEntity, value); }
        private IEntity contextSourceEntity;

        protected void OnContextSourceEntityChanged()
        {
            OnUpdateFilter();
        }

        public void UpdateFilter()
        {
            OnUpdateFilter();
        }

        protected abstract void OnUpdateFilter();

        bool IEntityContext.HasFilter { get => true; }

        event ObjectChangeEventHandler IEntity.Changed
        {
            add => Changed += value;
            remove => Changed -= value;
        }
    }

    public abstract class InMemoryFilteredEntityContext<TEntity>
        :
        FilteredEntityContext<TEntity>,
        IInMemoryFilteredContext
        where TEntity : class, IEntity
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public InMemoryFilteredEntityContext(Session session)
            :
            base(session)
        {
            ;
        }

        /// <summary>
        /// Returns the in-memory layer's shared default unit of work rather than a new one, so the
        /// base class's class-info lookups and GetEntities queries all run on this session.
        /// </summary>
        public UnitOfWork UnitOfWork { get => CurrentDatabase.GetDefaultDataLayer<ISupportInMemoryDataLayer>().DefaultInMemoryUnitOfWork; }

        /// <summary>
        /// Each feedback-source request gets a fresh in-memory unit of work, which the base
        /// DismissSession handler disposes.
        /// </summary>
        protected override UnitOfWork CreateUnitOfWork()
        {
            return CurrentDatabase.GetDefaultDataLayer<ISupportInMemoryDataLayer>().CreateInMemoryUnitOfWork();
        }

        Session IXPSessionProvider.Session { get => UnitOfWork; }

        event ObjectChangeEventHandler IEntity.Changed
        {
            add => Changed += value;
            remove => Changed -= value;
        }
    }
}
