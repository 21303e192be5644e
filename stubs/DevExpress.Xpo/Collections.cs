// Stands in for DevExpress XPO: collections of persistent objects (by criteria and sorting, or the
// objects on the other side of an association) and the list source for grids.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.DB
{
    public enum SortingDirection { Ascending, Descending }
}

namespace DevExpress.Xpo
{
    public class SortProperty
    {
        public SortProperty(string propertyName, SortingDirection direction)
        {
            PropertyName = propertyName;
            Direction = direction;
        }

        public string PropertyName { get; }
        public CriteriaOperator Property => new OperandProperty(PropertyName);
        public SortingDirection Direction { get; }

        internal static List<object> Sort(IEnumerable<object> objects, IList<SortProperty> sorting)
        {
            var list = objects.ToList();
            if (sorting == null || sorting.Count == 0) return list;
            IOrderedEnumerable<object> ordered = null;
            var comparer = Comparer<object>.Create(CriteriaEvaluator.Compare);
            foreach (var s in sorting)
            {
                Func<object, object> key = o => CriteriaEvaluator.GetPath(o, s.PropertyName);
                bool desc = s.Direction == SortingDirection.Descending;
                ordered = ordered == null
                    ? (desc ? list.OrderByDescending(key, comparer) : list.OrderBy(key, comparer))
                    : (desc ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer));
            }
            return ordered.ToList();
        }

        /// <summary>Reads "Name;Date DESC": a missing direction means ascending.</summary>
        internal static List<SortProperty> ParseList(string sorting) =>
            (sorting ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(p => p.Length > 0)
                .Select(p => new SortProperty(p[0].Trim('[', ']'), p.Length > 1 && p[1].StartsWith("DESC", StringComparison.OrdinalIgnoreCase)
                    ? SortingDirection.Descending : SortingDirection.Ascending)).ToList();
    }

    /// <summary>
    /// Loads its objects on first use. An association collection holds the objects whose
    /// reference points at the owner; adding sets that reference, removing clears it.
    /// </summary>
    public abstract class XPBaseCollection : IList, IDisposable
    {
        private readonly Type objectType;
        private readonly XPBaseObject owner;
        private readonly XPMemberInfo ownerReference;
        private readonly SortProperty[] sorting;
        private readonly CriteriaOperator criteria;
        private List<object> items;

        protected XPBaseCollection(Session session, Type objectType, bool loadingEnabled, CriteriaOperator criteria, SortProperty[] sorting)
        {
            Session = session;
            this.objectType = objectType;
            LoadingEnabled = loadingEnabled;
            this.criteria = criteria;
            this.sorting = sorting;
        }

        internal XPBaseCollection(Session session, Type objectType, XPBaseObject owner, XPMemberInfo collectionMember)
            : this(session, objectType, true, null, null)
        {
            this.owner = owner;
            ownerReference = collectionMember.GetAssociatedMember();
            LoadingEnabled = ownerReference != null;
        }

        public Session Session { get; }
        public XPClassInfo ObjectClassInfo => Session.GetClassInfo(objectType);
        public bool LoadingEnabled { get; set; }
        public bool IsLoaded => items != null;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private List<object> Items
        {
            get
            {
                if (items == null) items = LoadingEnabled ? Load() : new List<object>();
                return items;
            }
        }

        private List<object> Load()
        {
            if (ownerReference == null) return Session.GetObjects(ObjectClassInfo, criteria, sorting);
            var key = StorageValues.ToStorage(ownerReference, owner);
            var condition = owner.isNew || key == null ? (CriteriaOperator)new OperandValue(false)
                : new BinaryOperator(new QueryOperand(ownerReference.MappingField, "N0"), new OperandValue(key), BinaryOperatorType.Equal);
            return Session.GetAllObjects(ObjectClassInfo, condition)
                .Where(o => StorageValues.SameObject(ownerReference.GetValue(o), owner)).Cast<object>().ToList();
        }

        /// <summary>Reads the objects again on next use; a collection that does not load keeps its objects.</summary>
        public void Reload()
        {
            if (LoadingEnabled) items = null;
            Raise(NotifyCollectionChangedAction.Reset, null);
        }

        private void Raise(NotifyCollectionChangedAction action, object item) =>
            CollectionChanged?.Invoke(this, action == NotifyCollectionChangedAction.Reset
                ? new NotifyCollectionChangedEventArgs(action)
                : new NotifyCollectionChangedEventArgs(action, item));

        public int Count => Items.Count;
        protected object ItemAt(int index) => Items[index];
        protected List<object> Snapshot() => Items.ToList();

        public int BaseAdd(object newObject)
        {
            var list = Items;
            ownerReference?.SetValue(newObject, owner);
            AddLoaded(newObject);
            return IndexOf(newObject);
        }

        public bool BaseRemove(object theObject)
        {
            if (IndexOf(theObject) < 0) return false;
            if (ownerReference != null && StorageValues.SameObject(ownerReference.GetValue(theObject), owner)) ownerReference.SetValue(theObject, null);
            RemoveLoaded(theObject);
            return true;
        }

        /// <summary>Takes in an object (once) if the objects are loaded already.</summary>
        internal void AddLoaded(object obj)
        {
            if (items == null || IndexOf(obj) >= 0) return;
            items.Add(obj);
            Raise(NotifyCollectionChangedAction.Add, obj);
        }

        internal void RemoveLoaded(object obj)
        {
            if (items == null) return;
            int i = IndexOf(obj);
            if (i < 0) return;
            items.RemoveAt(i);
            Raise(NotifyCollectionChangedAction.Remove, obj);
        }

        public int IndexOf(object value) => Items.FindIndex(o => ReferenceEquals(o, value));
        public void RemoveAt(int index) => BaseRemove(Items[index]);

        public void Clear()
        {
            foreach (var o in Items.ToList()) BaseRemove(o);
        }

        public bool IsReadOnly => false;
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
        public void Dispose() { }

        bool IList.IsFixedSize => false;
        object IList.this[int index] { get => Items[index]; set => throw new NotSupportedException(); }
        int IList.Add(object value) => BaseAdd(value);
        bool IList.Contains(object value) => IndexOf(value) >= 0;
        void IList.Insert(int index, object value) => BaseAdd(value);
        void IList.Remove(object value) => BaseRemove(value);
        void ICollection.CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
        object ICollection.SyncRoot => this;
        bool ICollection.IsSynchronized => false;
    }

    public class XPCollection : XPBaseCollection
    {
        public XPCollection(Session session, Type objType, bool loadingEnabled) : base(session, objType, loadingEnabled, null, null) { }

        public object this[int index] => ItemAt(index);
    }

    public class XPCollection<T> : XPBaseCollection, IList<T> where T : class
    {
        public XPCollection(Session session) : this(session, true) { }
        public XPCollection(Session session, bool loadingEnabled) : base(session, typeof(T), loadingEnabled, null, null) { }
        public XPCollection(Session session, CriteriaOperator theCriteria, params SortProperty[] sortProperties)
            : base(session, typeof(T), true, theCriteria, sortProperties) { }
        internal XPCollection(Session session, XPBaseObject owner, XPMemberInfo collectionMember)
            : base(session, typeof(T), owner, collectionMember) { }

        public T this[int index] { get => (T)ItemAt(index); set => throw new NotSupportedException(); }
        public void Add(T newObject) => BaseAdd(newObject);

        public void AddRange(IEnumerable<T> objects)
        {
            foreach (var o in objects.ToList()) BaseAdd(o);
        }
        public bool Remove(T theObject) => BaseRemove(theObject);
        public bool Contains(T theObject) => IndexOf(theObject) >= 0;
        public int IndexOf(T theObject) => base.IndexOf(theObject);
        public void Insert(int index, T theObject) => BaseAdd(theObject);
        public void CopyTo(T[] array, int arrayIndex) => Snapshot().Cast<T>().ToList().CopyTo(array, arrayIndex);
        public new IEnumerator<T> GetEnumerator() => Snapshot().Cast<T>().GetEnumerator();
    }

    public class ResolveSessionEventArgs : EventArgs
    {
        public Session Session { get; set; }
    }

    /// <summary>
    /// List source for grids: each GetList asks ResolveSession for a session and loads the
    /// objects that fit FixedFilterCriteria, in DefaultSorting order.
    /// </summary>
    public class XPInstantFeedbackSource : IListSource, IDisposable
    {
        public XPInstantFeedbackSource(XPClassInfo objectClassInfo) { ObjectClassInfo = objectClassInfo; }

        public XPClassInfo ObjectClassInfo { get; }
        public string DisplayableProperties { get; set; } = string.Empty;
        public string DefaultSorting { get; set; } = string.Empty;
        public CriteriaOperator FixedFilterCriteria { get; set; }

        public event EventHandler<ResolveSessionEventArgs> ResolveSession;
        public event EventHandler<ResolveSessionEventArgs> DismissSession;

        bool IListSource.ContainsListCollection => false;

        IList IListSource.GetList()
        {
            var args = new ResolveSessionEventArgs();
            ResolveSession?.Invoke(this, args);
            var session = args.Session ?? XpoDefault.Session;
            var list = session.GetObjects(session.GetClassInfo(ObjectClassInfo.ClassType), FixedFilterCriteria, SortProperty.ParseList(DefaultSorting));
            DismissSession?.Invoke(this, args);
            return list;
        }

        public void Dispose() { }
    }
}

namespace DevExpress.Data.Async.Helpers
{
    /// <summary>A row that a list source loaded on another thread; OriginalRow is the object itself.</summary>
    public class ReadonlyThreadSafeProxyForObjectFromAnotherThread
    {
        public ReadonlyThreadSafeProxyForObjectFromAnotherThread(object originalRow) { OriginalRow = originalRow; }
        public object OriginalRow { get; }
    }
}
