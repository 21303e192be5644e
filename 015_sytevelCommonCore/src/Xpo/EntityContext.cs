/*
 * Exposes an entity type's rows through a lazily built XPInstantFeedbackSource, wrapped in a
 * non-persistent XPO object. The Collection getter builds the source from ContextType's class info
 * with all properties displayable, an IsInactive = false filter when that property exists, and the
 * current sort string. OnFilterCriteriaChanged and OnDefaultSortingChanged later rebuild or adjust
 * that source. GetEntities reads the same filter and sorting once into a plain list, and
 * AfterConstruction gives the context a type-derived identity before the Default hook runs.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

using NLog;

using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Extensions;

namespace sytevel.Common.Core.Xpo
{
    [NonPersistent]
    public abstract class EntityContext<TEntity>
        :
        NonPersistentBaseEntity,
        IEntityContext<TEntity>
        where TEntity : class, IEntity
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public EntityContext(Session session)
            :
            base(session)
        {
            AllowNew = false;

            ContextType = typeof(TEntity);
        }

        /// <summary>
        /// Key of the context; AfterConstruction fills it with the runtime type's full name when it
        /// is empty.
        /// </summary>
        [Key]
        [XmlIgnore]
        [Persistent("Identity"), Size(SizeAttribute.Unlimited)]
        public string Identity { get => identity; protected internal set => SetPropertyValue(nameof(Identity), ref identity, value); }
        private string identity;

        [NonPersistent]
        public IQueryable<TEntity> Query { get => query; protected set => SetPropertyValue(nameof(Query), ref query, value); }
        private IQueryable<TEntity> query;

        /// <summary>
        /// Runs a one-off XPCollection query with the source's current fixed filter and parsed
        /// DefaultSorting, copying the rows into a list before the collection is disposed. Reading
        /// Collection creates a feedback source if none exists, so the empty list only comes back
        /// when another IListSource was assigned.
        /// </summary>
        public IList GetEntities()
        {
            if (Collection is XPInstantFeedbackSource source)
            {
                using var collection = new XPCollection<TEntity>(((IXPSessionProvider)this).Session, source.FixedFilterCriteria, GetSortProperties().ToArray());

                return collection.ToList();
            }
            else
            {
                return new List<TEntity>();
            }
        }

#pragma warning disable CS3015

        [NonPersistent]
        public CriteriaOperator FilterCriteria { get => _filterCriteria; set => SetPropertyValue(nameof(FilterCriteria), ref _filterCriteria, value); }
        private CriteriaOperator _filterCriteria;

        [NonPersistent]
        public string DefaultSorting { get => _defaultSorting; protected set => SetPropertyValue(nameof(DefaultSorting), ref _defaultSorting, value); }
        private string _defaultSorting = string.Empty;

        /// <summary>
        /// Reads the field rather than Collection, so no source is created here; a later first read
        /// of Collection picks up _defaultSorting itself.
        /// </summary>
        protected void OnDefaultSortingChanged()
        {
            if (collection is XPInstantFeedbackSource source)
            {
                source.DefaultSorting = _defaultSorting;
            }
        }

        /// <summary>
        /// Parses semicolon-separated "Property [ASC|DESC]" entries, where a bare name means
        /// ascending and any other direction word drops the entry. Example: "Name DESC;Code;Date X"
        /// yields Name Descending and Code Ascending only.
        /// </summary>
        private IEnumerable<SortProperty> GetSortProperties()
        {
            var result = new List<SortProperty>();

            foreach (var sorting in _defaultSorting.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList())
            {
                var sortingProperty = sorting.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries).ToList();

                if (sortingProperty.Count == 1 || (sortingProperty.Count > 1 && sortingProperty[1].Equals(@"ASC", StringComparison.OrdinalIgnoreCase)))
                {
                    var sortProperty = new SortProperty(sortingProperty[0], SortingDirection.Ascending);

                    result.Add(sortProperty);
                }
                else if (sortingProperty.Count > 1 && sortingProperty[1].Equals(@"DESC", StringComparison.OrdinalIgnoreCase))
                {
                    var sortProperty = new SortProperty(sortingProperty[0], SortingDirection.Descending);

                    result.Add(sortProperty);
                }
            }

            _logger.Trace("GetSortProperties: {0}", string.Join(@";", result.Select(p => string.Format(@"{0} {1}", p.Property, p.Direction))));

            return result;
        }

        /// <summary>
        /// Changes the existing source's fixed filter in place instead of replacing it. If
        /// Collection held no feedback source, both assignments store null and the next read of
        /// Collection builds a fresh default source.
        /// </summary>
        protected void OnFilterCriteriaChanged3()
        {
            var source = Collection as XPInstantFeedbackSource;

            if (source != null)
            {
                Collection = null;

                if (source.DisplayableProperties.Contains(@"IsInactive", StringComparison.OrdinalIgnoreCase))
                {
                    if (_filterCriteria == null)
                    {
                        var criteria = CriteriaOperator.Parse(@"IsInactive = ?", false);

                        source.FixedFilterCriteria = criteria;

                        _logger.Trace(@"FilterCriteria: {0}", criteria);
                    }
                    else
                    {
                        // The filter text is wrapped in parentheses so its own ORs stay grouped
                        // under the added AND; false fills the positional ? parameter.
                        var criteria = CriteriaOperator.Parse(string.Format(@"({0}) AND IsInactive = ?", FilterCriteria), false);

                        source.FixedFilterCriteria = criteria;

                        _logger.Trace(@"FilterCriteria: {0}", criteria);
                    }
                }
                else
                {
                    source.FixedFilterCriteria = _filterCriteria;

                    _logger.Trace(@"FilterCriteria: {0}", _filterCriteria);
                }
            }

            Collection = source;
        }

        /// <summary>
        /// Computes the wanted fixed filter and replaces the source only when its text differs,
        /// ignoring case, from the current one, so an unchanged filter keeps the loaded source. A
        /// replacement copies DefaultSorting. If Collection holds some other IListSource, criteria
        /// stays null and that object is replaced by an unfiltered source.
        /// </summary>
        protected void OnFilterCriteriaChanged()
        {
            var collection = Collection as XPInstantFeedbackSource;

            CriteriaOperator criteria = null;

            if (collection != null)
            {
                var properties = (collection).DisplayableProperties;

                if (properties.Contains(@"IsInactive", StringComparison.OrdinalIgnoreCase))
                {
                    if (_filterCriteria == null)
                    {
                        criteria = CriteriaOperator.Parse(@"IsInactive = ?", false);
                    }
                    else
                    {
                        criteria = CriteriaOperator.Parse(string.Format(@"({0}) AND IsInactive = ?", _filterCriteria), false);
                    }
                }
                else
                {
                    criteria = _filterCriteria;
                }
            }

            // A current filter of null never compares equal, so that source is always rebuilt.
            if (collection == null || !((collection.FixedFilterCriteria?.ToString())?.Equals(criteria?.ToString(), StringComparison.OrdinalIgnoreCase) == true))
            {
                collection?.Dispose();

                var classInfo = ((IXPSessionProvider)this).Session.GetClassInfo(ContextType);
                var properties = classInfo.GetAllProperties();

                collection = new XPInstantFeedbackSource(classInfo)
                {
                    DisplayableProperties = string.Join(@";", properties.Select(p => p.Name)),
                    DefaultSorting = _defaultSorting,
                    FixedFilterCriteria = criteria,
                };

                // Each session request gets its own unit of work from CreateUnitOfWork, which the
                // DismissSession handler disposes; the context's own session is not handed to the
                // source.
                collection.ResolveSession += (s, e) =>
                {
                    e.Session = CreateUnitOfWork();
                };

                collection.DismissSession += (s, e) =>
                {
                    (e.Session as IDisposable)?.Dispose();
                };

                Collection = collection;

                _logger.Trace("OnFilterCriteriaChanged - '{0}', FilterCriteria: '{1}'", GetType(), collection.FixedFilterCriteria);
            }
        }

#pragma warning restore CS3015

        /// <summary>
        /// The getter ignores FilterCriteria, so a filter set before the first read only applies
        /// once OnFilterCriteriaChanged runs.
        /// </summary>
        [NonPersistent]
        public IListSource Collection
        {
            get
            {
                if (collection == null)
                {
                    var classInfo = ((IXPSessionProvider)this).Session.GetClassInfo(ContextType);
                    var properties = classInfo.GetAllProperties();

                    var source = new XPInstantFeedbackSource(classInfo)
                    {
                        DisplayableProperties = string.Join(@";", properties.Select(p => p.Name)),
                    };

                    if (source.DisplayableProperties.Contains("IsInactive", StringComparison.OrdinalIgnoreCase))
                    {
                        var criteria = CriteriaOperator.Parse(@"IsInactive = ?", false);

                        source.FixedFilterCriteria = criteria;

                        _logger.Trace("FilterCriteria: {0}", criteria);
                    }

                    source.DefaultSorting = _defaultSorting;
                    source.ResolveSession += (s, e) =>
                    {
                        e.Session = CreateUnitOfWork();
                    };
                    source.DismissSession += (s, e) =>
                    {
                        (e.Session as IDisposable)?.Dispose();
                    };

                    collection = source;
                }
                return collection;
            }
            protected set => collection = value; // XPInstantFeedbackSource
        }
        private IListSource collection;

        /// <summary>
        /// Sessions for the source share the data layer of the context's session; in-memory
        /// contexts override this.
        /// </summary>
        protected virtual UnitOfWork CreateUnitOfWork()
        {
            return new XPUnitOfWork(Session.DataLayer);
        }

        public override string GetIdentity()
        {
            return Identity;
        }

        /// <summary>
        /// The field is set directly, so no change notification is raised; Default then runs before
        /// the base AfterConstruction.
        /// </summary>
        public override void AfterConstruction()
        {
            if (string.IsNullOrEmpty(identity))
            {
                identity = GetType().FullName;
            }

            Default();

            base.AfterConstruction();
        }

        protected virtual void Default()
        {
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
