// Stands in for DevExpress XPO: sessions and units of work. A session keeps an identity map, tracks
// new, changed and deleted objects and writes them through its data layer's store on commit; a
// nested unit of work reads from and commits into its parent session.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public enum LockingOption { None, Optimistic }

    public class SessionManipulationEventArgs : EventArgs
    {
        public SessionManipulationEventArgs(Session session) { Session = session; }
        public Session Session { get; }
    }

    public delegate void SessionManipulationEventHandler(object sender, SessionManipulationEventArgs e);

    public class Session : IDisposable
    {
        /// <summary>Column in which a store keeps the class of each row.</summary>
        internal const string ClassColumn = "@ObjectType";
        private const string Alias = "N0";
        private static int lastId;

        private readonly int id = Interlocked.Increment(ref lastId);
        private readonly IDisposable[] disposeOnDisconnect;
        internal readonly Dictionary<(Type, object), XPBaseObject> identityMap = new Dictionary<(Type, object), XPBaseObject>();
        private readonly List<XPBaseObject> toSave = new List<XPBaseObject>();
        private readonly HashSet<object> toSaveSet = new HashSet<object>(ReferenceComparer.Instance);
        private readonly List<XPBaseObject> toDelete = new List<XPBaseObject>();
        private bool explicitTransaction;
        private bool disposed;
        private int loadingCount;

        /// <summary>Set while the session constructs an object it loads; the object's constructor clears it.</summary>
        internal bool ConstructingForLoad;

        public Session() : this(XpoDefault.GetDataLayer()) { }

        public Session(IDataLayer layer, params IDisposable[] disposeOnDisconnect)
        {
            DataLayer = layer;
            Dictionary = layer?.Dictionary ?? XpoDefault.Dictionary;
            this.disposeOnDisconnect = disposeOnDisconnect;
        }

        public Session(IObjectLayer layer, params IDisposable[] disposeOnDisconnect)
        {
            ObjectLayer = layer;
            Dictionary = layer?.Dictionary ?? XpoDefault.Dictionary;
            this.disposeOnDisconnect = disposeOnDisconnect;
        }

        internal Session(Session parent)
        {
            DataLayer = parent.DataLayer;
            ObjectLayer = parent.ObjectLayer;
            Dictionary = parent.Dictionary;
        }

        public IDataLayer DataLayer { get; }
        public IObjectLayer ObjectLayer { get; }
        public XPDictionary Dictionary { get; }
        public LockingOption LockingOption { get; set; } = LockingOption.Optimistic;
        public virtual bool InTransaction => explicitTransaction;
        public bool IsObjectsLoading => loadingCount > 0;
        public bool IsObjectsSaving { get; private set; }
        public bool HasBeenDisposed => disposed;

        public event EventHandler Disposed;
        public event ObjectChangeEventHandler ObjectChanged;
        public event SessionManipulationEventHandler AfterCommitTransaction;

        /// <summary>Unique per session instance.</summary>
        public override string ToString() => $"{GetType().FullName}({id})";

        #region metadata and keys

        public XPClassInfo GetClassInfo(Type classType) => Dictionary.GetClassInfo(classType);
        public XPClassInfo GetClassInfo(object theObject) => Dictionary.GetClassInfo(theObject.GetType());
        public object GetKeyValue(object theObject) => GetClassInfo(theObject).KeyProperty?.GetValue(theObject);

        private static (Type, object) MapKey(XPClassInfo ci, object key) => (ci.IdentityRoot.ClassType, key);

        #endregion

        #region change tracking

        internal void RegisterNewObject(XPBaseObject obj)
        {
            obj.isNew = true;
            if (InTransaction) AddToSave(obj);
        }

        private void AddToSave(XPBaseObject obj)
        {
            if (GetClassInfo(obj).IsPersistent && toSaveSet.Add(obj)) toSave.Add(obj);
        }

        internal void OnObjectChanged(XPBaseObject obj, ObjectChangeEventArgs args)
        {
            if (args.Reason == ObjectChangeReason.PropertyChanged && !obj.isDeleted)
            {
                var member = GetClassInfo(obj).FindMember(args.PropertyName);
                if (member != null && (member.IsPersistent || member.IsAliased) && InTransaction) AddToSave(obj);
                if (member != null && member.IsAssociation && member.ReferenceType != null
                    && member.GetAssociatedMember() is XPMemberInfo list && list.IsCollection)
                {
                    (args.OldValue as XPBaseObject)?.GetLoadedCollection(list.Name)?.RemoveLoaded(obj);
                    (args.NewValue as XPBaseObject)?.GetLoadedCollection(list.Name)?.AddLoaded(obj);
                }
            }
            ObjectChanged?.Invoke(this, args);
        }

        public bool IsNewObject(object theObject) => ((XPBaseObject)theObject).isNew;
        public bool IsObjectToSave(object theObject) => toSaveSet.Contains(theObject) && !((XPBaseObject)theObject).isDeleted;
        public bool IsObjectToDelete(object theObject) => toDelete.Contains(theObject, ReferenceComparer.Instance);
        public ICollection GetObjectsToSave() => toSave.Where(o => !o.isDeleted).ToList();
        public ICollection GetObjectsToDelete() => toDelete.ToList();

        public void Save(object theObject)
        {
            AddToSave((XPBaseObject)theObject);
            if (!InTransaction) Flush();
        }

        /// <summary>
        /// Deletes the object: aggregated children go with it, other children lose their reference
        /// to it. Outside a transaction the store is written at once.
        /// </summary>
        public void Delete(object theObject)
        {
            var obj = (XPBaseObject)theObject;
            if (obj.isDeleted) return;
            obj.CallOnDeleting();
            var ci = GetClassInfo(obj);
            foreach (var list in ci.CollectionProperties.Where(m => m.IsAssociation))
            {
                var back = list.GetAssociatedMember();
                foreach (var child in ((XPBaseCollection)list.GetValue(obj)).Cast<object>().ToList())
                    if (list.IsAggregated) Delete(child);
                    else if (back != null && !back.IsCollection) back.SetValue(child, null);
            }
            foreach (var reference in ci.Members.Where(m => m.IsAssociation && m.ReferenceType != null))
                if (reference.GetValue(obj) is XPBaseObject owner && reference.GetAssociatedMember() is XPMemberInfo list)
                    owner.GetLoadedCollection(list.Name)?.RemoveLoaded(obj);
            obj.isDeleted = true;
            if (toSaveSet.Remove(obj)) toSave.Remove(obj);
            if (!obj.isNew) toDelete.Add(obj);
            obj.CallOnDeleted();
            ObjectChanged?.Invoke(this, new ObjectChangeEventArgs(this, obj, ObjectChangeReason.Delete, null, null, null));
            if (!InTransaction) Flush();
        }

        public void BeginTransaction() => explicitTransaction = true;

        public void CommitTransaction()
        {
            Flush();
            explicitTransaction = false;
        }

        public void RollbackTransaction()
        {
            DropChanges();
            explicitTransaction = false;
        }

        /// <summary>Forgets pending changes; changed and deleted objects are read again from the source.</summary>
        public void DropChanges()
        {
            var changed = toSave.Where(o => !o.isNew).Concat(toDelete).ToList();
            foreach (var o in toDelete) o.isDeleted = false;
            toSave.Clear();
            toSaveSet.Clear();
            toDelete.Clear();
            if (!disposed)
                foreach (var o in changed) Reload(o);
        }

        public void DropIdentityMap() => identityMap.Clear();

        /// <summary>Runs OnSaving, writes the changes, then runs OnSaved.</summary>
        private void Flush()
        {
            if (IsObjectsSaving) return;
            IsObjectsSaving = true;
            List<XPBaseObject> saving;
            try
            {
                saving = new List<XPBaseObject>();
                var seen = new HashSet<object>(ReferenceComparer.Instance);
                for (var next = toSave.ToList(); next.Count > 0; next = toSave.Where(o => !seen.Contains(o)).ToList())
                    foreach (var o in next)
                        if (seen.Add(o) && !o.isDeleted)
                        {
                            o.CallOnSaving();
                            saving.Add(o);
                        }
                saving.RemoveAll(o => o.isDeleted);
                var deleting = toDelete.ToList();
                if (saving.Count == 0 && deleting.Count == 0) return;
                WriteChanges(saving, deleting);
                toSave.Clear();
                toSaveSet.Clear();
                toDelete.Clear();
                foreach (var o in deleting)
                    identityMap.Remove(MapKey(GetClassInfo(o), GetKeyValue(o)));
                foreach (var o in saving)
                {
                    o.isNew = false;
                    var key = GetKeyValue(o);
                    if (key != null) identityMap[MapKey(GetClassInfo(o), key)] = o;
                }
            }
            finally
            {
                IsObjectsSaving = false;
            }
            foreach (var o in saving) o.CallOnSaved();
            AfterCommitTransaction?.Invoke(this, new SessionManipulationEventArgs(this));
        }

        /// <summary>Writes saved and deleted objects through the data layer, one statement per object.</summary>
        internal virtual void WriteChanges(List<XPBaseObject> saving, List<XPBaseObject> deleting)
        {
            var statements = new List<ModificationStatement>();
            foreach (var o in saving)
            {
                var ci = GetClassInfo(o);
                var cells = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (XPMemberInfo m in ci.PersistentProperties)
                {
                    var value = m.GetValue(o);
                    foreach (var c in m.ColumnMembers)
                        if (!cells.ContainsKey(c.MappingField)) cells[c.MappingField] = StorageValues.ToStorage(c, c == m ? value : c.GetValue(value));
                }
                cells[ClassColumn] = ci.FullName;
                statements.Add(o.isNew
                    ? (ModificationStatement)new InsertStatement(new DBTable(ci.TableName), Alias, cells.Keys, cells.Values)
                    : new UpdateStatement(new DBTable(ci.TableName), Alias, cells.Keys, cells.Values, KeyCondition(ci, GetKeyValue(o))));
            }
            foreach (var o in deleting)
            {
                var ci = GetClassInfo(o);
                statements.Add(new DeleteStatement(new DBTable(ci.TableName), Alias, KeyCondition(ci, GetKeyValue(o))));
            }
            ModifyData(statements.ToArray());
        }

        /// <summary>
        /// Takes the statements a client session wrote through a serializable object layer as changes
        /// of this session's objects: new ones are made (without AfterConstruction) and changed ones
        /// loaded, then filled and saved; deleted ones are deleted. Committing runs their hooks. A statement
        /// of a class this session cannot find goes to the store as it is.
        /// </summary>
        internal void ReadChanges(ModificationStatement[] statements)
        {
            var filled = new List<(XPBaseObject, XPClassInfo, Dictionary<string, object>)>();
            foreach (var s in statements)
            {
                var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < s.Parameters.Count; i++) values[((QueryOperand)s.Operands[i]).ColumnName] = s.Parameters[i].Value;
                var ci = ResolveRowClass(values.TryGetValue(ClassColumn, out var name) ? (string)name : null,
                    Dictionary.Classes.Where(c => c.IsPersistent && string.Equals(c.TableName, s.Table.Name, StringComparison.OrdinalIgnoreCase)).ToList());
                if (ci == null) ModifyData(s);
                else if (s is InsertStatement)
                {
                    var o = CreateForLoad(ci);
                    o.isLoading = true;
                    ci.KeyProperty?.SetValue(o, ReadMember(ci.KeyProperty, values));
                    o.isLoading = false;
                    RegisterNewObject(o);
                    filled.Add((o, ci, values));
                }
                else
                    foreach (var o in SelectObjects(ci, s.Condition, false))
                        if (s is DeleteStatement) Delete(o);
                        else filled.Add((o, ci, values));
            }
            // Filled after all new objects are known, so that references between them resolve.
            foreach (var (o, ci, values) in filled)
            {
                o.isLoading = true;
                try
                {
                    foreach (XPMemberInfo m in ci.PersistentProperties)
                        if (m.IsStruct || values.ContainsKey(m.MappingField)) m.SetValue(o, ReadMember(m, values));
                }
                finally { o.isLoading = false; }
                Save(o);
            }
        }

        /// <summary>Key column(s) equal to the key's stored value(s).</summary>
        private static CriteriaOperator KeyCondition(XPClassInfo ci, object key)
        {
            var k = ci.KeyProperty;
            var parts = k.ColumnMembers.Select(c => (CriteriaOperator)new BinaryOperator(new QueryOperand(c.MappingField, Alias),
                new OperandValue(StorageValues.ToStorage(c, c == k ? key : c.GetValue(key))), BinaryOperatorType.Equal)).ToArray();
            return parts.Length == 1 ? parts[0] : new GroupOperator(GroupOperatorType.And, parts);
        }

        /// <summary>A member's value from a row; a struct member is built from its fields' columns.</summary>
        private object ReadMember(XPMemberInfo m, Dictionary<string, object> values)
        {
            if (!m.IsStruct) return StorageValues.FromStorage(m, values.TryGetValue(m.MappingField, out var raw) ? raw : null, this);
            var value = Activator.CreateInstance(m.MemberType);
            foreach (var f in m.SubMembers)
                f.SetValue(value, StorageValues.FromStorage(f, values.TryGetValue(f.MappingField, out var raw) ? raw : null, this));
            return value;
        }

        /// <summary>Runs statements through the session's data layer or object layer.</summary>
        internal SelectedData SelectData(params SelectStatement[] selects) =>
            DataLayer?.SelectData(selects) ?? ObjectLayer?.SelectData(selects) ?? throw new NotSupportedException("This session has no layer to read from.");

        internal ModificationResult ModifyData(params ModificationStatement[] dmlStatements) =>
            DataLayer?.ModifyData(dmlStatements) ?? ObjectLayer?.ModifyData(dmlStatements) ?? throw new NotSupportedException("This session has no layer to write to.");

        #endregion

        #region loading

        public object GetObjectByKey(XPClassInfo classInfo, object id)
        {
            var keyMember = classInfo?.KeyProperty;
            if (id == null || keyMember == null) return null;
            var key = StorageValues.ChangeType(id, keyMember.MemberType);
            if (identityMap.TryGetValue(MapKey(classInfo, key), out var found) || (peekMap?.TryGetValue(MapKey(classInfo, key), out found) ?? false))
                return !found.isDeleted && classInfo.ClassType.IsInstanceOfType(found) ? found : null;
            found = toSave.FirstOrDefault(o => o.isNew && !o.isDeleted && classInfo.ClassType.IsInstanceOfType(o) && Equals(GetKeyValue(o), key))
                ?? identityMap.Values.FirstOrDefault(o => !o.isDeleted && classInfo.ClassType.IsInstanceOfType(o) && Equals(GetKeyValue(o), key));
            return found ?? LoadByKeyFromSource(classInfo, key);
        }

        public object GetObjectByKey(Type classType, object id) => GetObjectByKey(GetClassInfo(classType), id);
        public T GetObjectByKey<T>(object id) => (T)GetObjectByKey(typeof(T), id);

        /// <summary>Objects of the class that fit the criteria, in the given order.</summary>
        internal List<object> GetObjects(XPClassInfo ci, CriteriaOperator criteria, IList<SortProperty> sorting, CriteriaOperator storeCondition = null)
        {
            IEnumerable<object> objects = GetAllObjects(ci, storeCondition);
            if (!ReferenceEquals(criteria, null)) objects = objects.Where(o => CriteriaEvaluator.Fit(criteria, o));
            return SortProperty.Sort(objects, sorting);
        }

        /// <summary>
        /// The session's view of a class: what the source holds (narrowed by the store condition),
        /// objects already in memory and new ones, without deleted ones.
        /// </summary>
        internal List<XPBaseObject> GetAllObjects(XPClassInfo ci, CriteriaOperator storeCondition = null)
        {
            var seen = new HashSet<object>(ReferenceComparer.Instance);
            return LoadFromSource(ci, storeCondition)
                .Concat(identityMap.Values.Where(ci.ClassType.IsInstanceOfType).ToList())
                .Concat(toSave.Where(o => o.isNew && ci.ClassType.IsInstanceOfType(o)))
                .Where(o => !o.isDeleted && seen.Add(o)).ToList();
        }

        internal virtual IEnumerable<XPBaseObject> LoadFromSource(XPClassInfo ci, CriteriaOperator storeCondition) =>
            SelectObjects(ci, storeCondition, false);

        internal virtual XPBaseObject LoadByKeyFromSource(XPClassInfo ci, object key) =>
            SelectObjects(ci, KeyCondition(ci, key), false).FirstOrDefault(o => !o.isDeleted);

        /// <summary>Reads the rows of the class's tables and turns them into objects of this session.</summary>
        private List<XPBaseObject> SelectObjects(XPClassInfo ci, CriteriaOperator condition, bool refresh)
        {
            var result = new List<XPBaseObject>();
            if (DataLayer == null && ObjectLayer == null) return result;
            foreach (var table in ci.PersistentDescendants.GroupBy(c => c.TableName, StringComparer.OrdinalIgnoreCase))
            {
                var columns = table.SelectMany(c => c.PersistentProperties.Cast<XPMemberInfo>()).SelectMany(m => m.ColumnMembers).Select(m => m.MappingField)
                    .Concat(new[] { ClassColumn }).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                var select = new SelectStatement(new DBTable(table.Key), Alias) { Condition = condition };
                select.Operands.AddRange(columns.Select(c => new QueryOperand(c, Alias)));
                foreach (var row in SelectData(select).ResultSet[0].Rows)
                {
                    var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < columns.Count; i++) values[columns[i]] = row.Values[i];
                    var rowClass = ResolveRowClass(values[ClassColumn] as string, table.ToList());
                    if (rowClass != null && ci.ClassType.IsAssignableFrom(rowClass.ClassType))
                        result.Add(Materialize(rowClass, values, refresh));
                }
            }
            return result;
        }

        private XPClassInfo ResolveRowClass(string className, List<XPClassInfo> tableClasses)
        {
            if (className == null)
                return tableClasses.FirstOrDefault(c => c.BaseClass == null || c.BaseClass.TableName != c.TableName) ?? tableClasses.FirstOrDefault();
            return tableClasses.FirstOrDefault(c => c.FullName == className) ?? Dictionary.QueryClassInfo(string.Empty, className);
        }

        /// <summary>The object for a row: the one in the identity map, or a new one filled while loading.</summary>
        private XPBaseObject Materialize(XPClassInfo ci, Dictionary<string, object> values, bool refresh)
        {
            var key = ReadMember(ci.KeyProperty, values);
            void SetValues(XPBaseObject o)
            {
                foreach (XPMemberInfo m in ci.PersistentProperties)
                    if (m.IsStruct || values.ContainsKey(m.MappingField)) m.SetValue(o, ReadMember(m, values));
            }
            if (refresh && identityMap.TryGetValue(MapKey(ci, key), out var obj))
            {
                Fill(obj, () => SetValues(obj));
                return obj;
            }
            return Place(ci, key, SetValues);
        }

        private int peekDepth;
        internal Dictionary<(Type, object), XPBaseObject> peekMap;

        /// <summary>
        /// Runs a query that only counts or aggregates: objects not yet in the session are made only
        /// for it (no OnLoaded, not kept), so validation rules that query again do not recurse.
        /// </summary>
        internal T Peek<T>(Func<T> query)
        {
            if (peekDepth++ == 0) peekMap = new Dictionary<(Type, object), XPBaseObject>();
            try { return query(); }
            finally { if (--peekDepth == 0) peekMap = null; }
        }

        /// <summary>The session's object for a key: found in the identity map, or made and filled (kept aside while peeking).</summary>
        internal XPBaseObject Place(XPClassInfo ci, object key, Action<XPBaseObject> setValues, Action<XPBaseObject> init = null)
        {
            var mapKey = MapKey(ci, key);
            if (key != null && (identityMap.TryGetValue(mapKey, out var obj) || (peekMap?.TryGetValue(mapKey, out obj) ?? false))) return obj;
            obj = CreateForLoad(ci);
            init?.Invoke(obj);
            if (peekMap != null)
            {
                if (key != null) peekMap[mapKey] = obj;
                obj.isLoading = true;
                try { setValues(obj); }
                finally { obj.isLoading = false; }
                return obj;
            }
            if (key != null) identityMap[mapKey] = obj;
            Fill(obj, () => setValues(obj));
            return obj;
        }

        internal XPBaseObject CreateForLoad(XPClassInfo ci)
        {
            ConstructingForLoad = true;
            try
            {
                var obj = (XPBaseObject)ci.CreateNewObject(this);
                obj.isNew = false;
                return obj;
            }
            finally
            {
                ConstructingForLoad = false;
            }
        }

        /// <summary>Sets values while the object is loading, then runs OnLoaded.</summary>
        internal void Fill(XPBaseObject obj, Action setValues)
        {
            obj.isLoading = true;
            loadingCount++;
            try
            {
                obj.CallOnLoading();
                setValues();
            }
            finally
            {
                obj.isLoading = false;
                loadingCount--;
            }
            obj.CallOnLoaded();
        }

        /// <summary>Reads the object's stored values again.</summary>
        public virtual void Reload(object theObject)
        {
            var obj = (XPBaseObject)theObject;
            if (obj.isNew) return;
            var ci = GetClassInfo(obj);
            SelectObjects(ci, KeyCondition(ci, GetKeyValue(obj)), true);
        }

        /// <summary>Loads the named members (paths allowed) of the given objects.</summary>
        public void PreFetch(IEnumerable objects, params string[] memberNames)
        {
            foreach (var o in objects)
                foreach (var name in memberNames)
                    CriteriaEvaluator.GetPath(o, name);
        }

        #endregion

        #region SQL

        /// <summary>SQL runs on a data store that talks to a database; parameters are named like ":ID".</summary>
        public int ExecuteNonQuery(string sql) => ExecuteNonQuery(sql, new string[0], new object[0]);
        public int ExecuteNonQuery(string sql, string[] parameterNames, object[] parameterValues) =>
            SqlStore().ExecuteNonQuery(sql, parameterNames, parameterValues);
        public SelectedData ExecuteQuery(string sql) => SqlStore().ExecuteQuery(sql, new string[0], new object[0], false);
        public SelectedData ExecuteQueryWithMetadata(string sql) => ExecuteQueryWithMetadata(sql, new string[0], new object[0]);
        public SelectedData ExecuteQueryWithMetadata(string sql, string[] parameterNames, object[] parameterValues) =>
            SqlStore().ExecuteQuery(sql, parameterNames, parameterValues, true);

        private ConnectionProviderSql SqlStore() =>
            DataCacheRoot.Innermost((DataLayer as SimpleDataLayer)?.ConnectionProvider) as ConnectionProviderSql
            ?? throw new NotSupportedException("The data store of this session does not run SQL.");

        #endregion

        public NestedUnitOfWork BeginNestedUnitOfWork() => new NestedUnitOfWork(this);

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Dispose(true);
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && disposeOnDisconnect != null)
                foreach (var d in disposeOnDisconnect) d?.Dispose();
        }
    }

    /// <summary>A session that is always in a transaction: changes are written by CommitChanges.</summary>
    public class UnitOfWork : Session
    {
        public UnitOfWork() { }
        public UnitOfWork(IDataLayer layer, params IDisposable[] disposeOnDisconnect) : base(layer, disposeOnDisconnect) { }
        public UnitOfWork(IObjectLayer layer, params IDisposable[] disposeOnDisconnect) : base(layer, disposeOnDisconnect) { }
        internal UnitOfWork(Session parent) : base(parent) { }

        public override bool InTransaction => true;

        public void CommitChanges() => CommitTransaction();

        public Task CommitChangesAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                CommitChanges();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }

    public class ExplicitUnitOfWork : UnitOfWork
    {
        public ExplicitUnitOfWork(IDataLayer layer, params IDisposable[] disposeOnDisconnect) : base(layer, disposeOnDisconnect) { }
    }

    /// <summary>
    /// Works on copies of its parent's objects; CommitChanges copies the changes back into the
    /// parent, which writes them when it commits.
    /// </summary>
    public class NestedUnitOfWork : UnitOfWork
    {
        internal NestedUnitOfWork(Session parent) : base(parent) { Parent = parent; }

        public Session Parent { get; }

        public T GetNestedObject<T>(T obj) => (T)GetNestedObject((object)obj);

        /// <summary>This unit's copy of a parent object.</summary>
        public object GetNestedObject(object obj)
        {
            if (!(obj is XPBaseObject p) || p.Session == this) return obj;
            var ci = GetClassInfo(p);
            return Place(ci, Parent.GetKeyValue(p), copy => CopyValues(ci, p, copy, x => (XPBaseObject)GetNestedObject(x)), copy => copy.isNew = p.isNew);
        }

        public T GetParentObject<T>(T obj) => (T)GetParentObject((object)obj);

        /// <summary>The parent's object with the same key, or null when the parent has none.</summary>
        public object GetParentObject(object obj) => ParentOf(obj as XPBaseObject, false);

        private XPBaseObject ParentOf(XPBaseObject obj, bool create)
        {
            if (obj == null || obj.Session == Parent) return obj;
            var ci = GetClassInfo(obj);
            var key = GetKeyValue(obj);
            var p = key == null ? null : (XPBaseObject)Parent.GetObjectByKey(ci, key);
            if (p != null || !create) return p;
            p = Parent.CreateForLoad(ci);
            p.isLoading = true;
            ci.KeyProperty?.SetValue(p, key);
            p.isLoading = false;
            Parent.RegisterNewObject(p);
            p.isLoading = true;
            try { CopyValues(ci, obj, p, x => ParentOf(x, true)); }
            finally { p.isLoading = false; }
            return p;
        }

        private static void CopyValues(XPClassInfo ci, XPBaseObject from, XPBaseObject to, Func<XPBaseObject, XPBaseObject> map)
        {
            foreach (XPMemberInfo m in ci.PersistentProperties)
            {
                var v = m.GetValue(from);
                m.SetValue(to, m.ReferenceType != null && v is XPBaseObject r ? map(r) : v);
            }
        }

        private T FromParent<T>(Func<T> read) => peekMap != null ? Parent.Peek(read) : read();

        internal override IEnumerable<XPBaseObject> LoadFromSource(XPClassInfo ci, CriteriaOperator storeCondition) =>
            FromParent(() => Parent.GetAllObjects(ci, storeCondition)).Select(p => (XPBaseObject)GetNestedObject(p)).ToList();

        internal override XPBaseObject LoadByKeyFromSource(XPClassInfo ci, object key) =>
            (XPBaseObject)GetNestedObject(FromParent(() => Parent.GetObjectByKey(ci, key)));

        internal override void WriteChanges(List<XPBaseObject> saving, List<XPBaseObject> deleting)
        {
            foreach (var o in saving)
            {
                var p = ParentOf(o, true);
                CopyValues(GetClassInfo(o), o, p, x => ParentOf(x, true));
                Parent.Save(p);
            }
            foreach (var o in deleting)
                if (ParentOf(o, false) is XPBaseObject p) Parent.Delete(p);
        }

        public override void Reload(object theObject)
        {
            var obj = (XPBaseObject)theObject;
            var p = ParentOf(obj, false);
            if (p != null) Fill(obj, () => CopyValues(GetClassInfo(obj), p, obj, x => (XPBaseObject)GetNestedObject(x)));
        }
    }
}
