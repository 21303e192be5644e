using System.Collections;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo;

namespace sytevel.Common.Core.Xpo
{
    public abstract partial class NonPersistentEntityContext<TEntity>
    {
        /// <summary>
        /// Limits GetEntities; the entities are not loaded from a store, so the criteria are
        /// evaluated on the objects of Collection.
        /// </summary>
        [NonPersistent]
        public CriteriaOperator FilterCriteria { get => filterCriteria; set => SetPropertyValue(nameof(FilterCriteria), ref filterCriteria, value); }
        private CriteriaOperator filterCriteria;

        /// <summary>
        /// The entities of Collection that fit FilterCriteria (all of them without criteria); empty
        /// while there is no Collection.
        /// </summary>
        public IList GetEntities()
        {
            if (Collection == null)
            {
                return new TEntity[0];
            }

            if (ReferenceEquals(filterCriteria, null))
            {
                return Collection.ToList();
            }

            var evaluator = new ExpressionEvaluator(TypeDescriptor.GetProperties(typeof(TEntity)), filterCriteria);
            return Collection.Where(entity => evaluator.Fit(entity)).ToList();
        }
    }
}
