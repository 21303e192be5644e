using System.Collections.Generic;
using sytevel.Common.Core.Collections;

namespace sytevel.Common.Core.Xpo.Collections
{
    /// <summary>
    /// Binding list of entities.
    /// </summary>
    public interface IEntityBindingList<TEntity> : IDataBindingList<TEntity>
    {
    }

    /// <summary>
    /// Binding list over a list of entities (e.g. an XPCollection); changes go to that list.
    /// </summary>
    public class EntityBindingList<TEntity> : DataBindingList<TEntity>, IEntityBindingList<TEntity>
    {
        public EntityBindingList(IList<TEntity> list) : base(list)
        {
        }
    }
}
