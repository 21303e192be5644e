// Stands in for DevExpress XPO: the base classes of persistent objects, their change notification
// and life-cycle hooks.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public interface ISessionProvider
    {
        Session Session { get; }
    }

    public interface IXPSimpleObject : ISessionProvider
    {
        XPClassInfo ClassInfo { get; }
    }

    public enum ObjectChangeReason { Reset, PropertyChanged, Delete, Save }

    public class ObjectChangeEventArgs : EventArgs
    {
        public ObjectChangeEventArgs(Session session, object obj, ObjectChangeReason reason, string propertyName, object oldValue, object newValue)
        {
            Session = session;
            Object = obj;
            Reason = reason;
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public Session Session { get; }
        public object Object { get; }
        public ObjectChangeReason Reason { get; }
        public string PropertyName { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public delegate void ObjectChangeEventHandler(object sender, ObjectChangeEventArgs e);

    /// <summary>
    /// Base of persistent objects. A new object registers with its session and runs
    /// AfterConstruction; an object the session loads skips both and gets OnLoading/OnLoaded.
    /// </summary>
    [NonPersistent]
    public abstract class XPBaseObject : IXPSimpleObject, INotifyPropertyChanged, IComparable
    {
        internal bool isLoading;
        internal bool isNew = true;
        internal bool isDeleted;
        private Dictionary<string, object> customValues;
        private Dictionary<string, XPBaseCollection> collections;

        protected XPBaseObject(Session session)
        {
            Session = session ?? XpoDefault.Session;
            if (Session.ConstructingForLoad)
            {
                isLoading = true;
                return;
            }
            Session.RegisterNewObject(this);
            AfterConstruction();
        }

        public Session Session { get; }
        public XPClassInfo ClassInfo => Session.GetClassInfo(GetType());
        protected bool IsLoading => isLoading;
        public bool IsDeleted => isDeleted;

        public event ObjectChangeEventHandler Changed;
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void AfterConstruction() { }
        protected virtual void OnLoading() { }
        protected virtual void OnLoaded() { }
        protected virtual void OnSaving() { }
        protected virtual void OnSaved() { }
        protected virtual void OnDeleting() { }
        protected virtual void OnDeleted() { }

        internal void CallOnLoading() => OnLoading();
        internal void CallOnLoaded() => OnLoaded();
        internal void CallOnSaving() => OnSaving();
        internal void CallOnSaved() => OnSaved();
        internal void CallOnDeleting() => OnDeleting();
        internal void CallOnDeleted() => OnDeleted();

        /// <summary>Orders persistent objects by their keys.</summary>
        public int CompareTo(object value) =>
            value is XPBaseObject other ? System.Collections.Comparer.Default.Compare(Session.GetKeyValue(this), other.Session.GetKeyValue(other))
            : value == null ? 1 : throw new ArgumentException($"'{value.GetType()}' is not a persistent object.");

        public void Save() => Session.Save(this);
        public void Delete() => Session.Delete(this);
        public void Reload() => Session.Reload(this);

        /// <summary>Stores the value; when it differs from the old one, reports the change through OnChanged.</summary>
        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(propertyValueHolder, newValue)) return false;
            object oldValue = propertyValueHolder;
            propertyValueHolder = newValue;
            OnChanged(propertyName, oldValue, newValue);
            return true;
        }

        protected void OnChanged(string propertyName) => OnChanged(propertyName, null, null);

        protected virtual void OnChanged(string propertyName, object oldValue, object newValue) =>
            TriggerObjectChanged(new ObjectChangeEventArgs(Session, this, ObjectChangeReason.PropertyChanged, propertyName, oldValue, newValue));

        /// <summary>Marks the object changed in its session (unless loading) and raises the events.</summary>
        protected virtual void TriggerObjectChanged(ObjectChangeEventArgs args)
        {
            if (!isLoading) Session.OnObjectChanged(this, args);
            Changed?.Invoke(this, args);
            if (args.Reason == ObjectChangeReason.PropertyChanged) RaisePropertyChangedEvent(args.PropertyName);
        }

        protected void RaisePropertyChangedEvent(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>The association collection of the named property, created on first use.</summary>
        protected XPCollection<T> GetCollection<T>([CallerMemberName] string propertyName = null) where T : class
        {
            collections = collections ?? new Dictionary<string, XPBaseCollection>();
            if (!collections.TryGetValue(propertyName, out var c))
                collections[propertyName] = c = new XPCollection<T>(Session, this, ClassInfo.GetMember(propertyName));
            return (XPCollection<T>)c;
        }

        internal XPBaseCollection GetLoadedCollection(string propertyName) =>
            collections != null && collections.TryGetValue(propertyName, out var c) ? c : null;

        internal object GetCustomValue(string name) =>
            customValues != null && customValues.TryGetValue(name, out var v) ? v : null;

        internal void SetCustomValue(string name, object value)
        {
            var old = GetCustomValue(name);
            if (Equals(old, value)) return;
            (customValues = customValues ?? new Dictionary<string, object>())[name] = value;
            OnChanged(name, old, value);
        }
    }

    /// <summary>A persistent object without optimistic locking.</summary>
    [NonPersistent]
    public abstract class XPLiteObject : XPBaseObject
    {
        protected XPLiteObject(Session session) : base(session) { }
    }

    /// <summary>A row of the class-type table.</summary>
    public class XPObjectType : XPLiteObject
    {
        public XPObjectType(Session session) : base(session) { }

        private int oid;
        private string typeName;
        private string assemblyName;

        [Key]
        public int Oid { get => oid; set => SetPropertyValue(nameof(Oid), ref oid, value); }

        [Size(254)]
        public string TypeName { get => typeName; set => SetPropertyValue(nameof(TypeName), ref typeName, value); }

        [Size(254)]
        public string AssemblyName { get => assemblyName; set => SetPropertyValue(nameof(AssemblyName), ref assemblyName, value); }
    }
}
