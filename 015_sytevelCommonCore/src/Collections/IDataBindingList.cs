/*
 * Binding-list contracts that add refresh, paired update brackets and a switch for change events.
 * The generic form adds typed access and UpdateSourceCollection.
 */
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;

namespace sytevel.Common.Core.Collections
{
    public interface IDataBindingList : IBindingList, IList
    {
        void Refresh();
        void BeginUpdate();
        void EndUpdate();

        bool RaiseListChangedEvents { get; set; }
    }

    public interface IDataBindingList<TData> : IDataBindingList, IBindingList, IList, IList<TData>
    {
        void UpdateSourceCollection(IList<TData> list);
    }
}
