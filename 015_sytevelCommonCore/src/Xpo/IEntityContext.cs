using System;
using System.Collections;
using System.ComponentModel;
using DevExpress.Data.Filtering;

namespace sytevel.Common.Core.Xpo
{
    /// <summary>
    /// An entity that owns a collection of other entities, optionally limited by FilterCriteria.
    /// </summary>
    public interface IEntityContext : IEntity
    {
        /// <summary>
        /// Sammlung enthält alle Objekte.
        /// </summary>
        object EntityCollection { get; }

        /// <summary>
        /// Gibt an ob in der Datenquelle neue Objecte angelegt werden dürfen.
        /// </summary>
        bool AllowNew { get; }

        /// <summary>
        /// Gibt an welchem Typ der Kontext hat.
        /// </summary>
        Type ContextType { get; }

        /// <summary>
        /// Gibt an, ob ob der Kontext einen Filter enthält.
        /// </summary>
        bool HasFilter { get; }

        /// <summary>
        /// Gibt alle Objekte zurück.
        /// </summary>
        IList GetEntities();

        /// <summary>
        /// Gibt, oder setzt den zu verwendenden Filterstring.
        /// </summary>
        CriteriaOperator FilterCriteria { get; set; }
    }

    /// <summary>
    /// Typed context; its Collection hides the base member and is returned as IListSource so it can
    /// be bound directly.
    /// </summary>
    public interface IEntityContext<TEntity> : IEntityContext
    {
        /// <summary>
        /// The new keyword hides any inherited Collection member of the same name.
        /// </summary>
        new IListSource Collection { get; }
    }
}
