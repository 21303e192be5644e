// Stands in for DevExpress XPO: class and member metadata built by reflection from the mapping
// attributes (tables, columns, keys, references, associations, converters, aliases).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.Xpo.Metadata
{
    /// <summary>Holds the class infos; a class met for the first time is added then.</summary>
    public class XPDictionary
    {
        private readonly Dictionary<Type, XPClassInfo> classes = new Dictionary<Type, XPClassInfo>();
        internal readonly object Sync = new object();

        /// <summary>Raised when members or attributes change, so that classes rebuild their member lists.</summary>
        internal int Version;

        internal void Changed() => System.Threading.Interlocked.Increment(ref Version);

        public ICollection<XPClassInfo> Classes { get { lock (Sync) return classes.Values.ToList(); } }

        public XPClassInfo GetClassInfo(Type classType)
        {
            if (classType == null) return null;
            lock (Sync)
            {
                if (classes.TryGetValue(classType, out var ci)) return ci;
                XPClassInfo baseInfo = IsPersistentType(classType.BaseType) ? GetClassInfo(classType.BaseType) : null;
                ci = new XPClassInfo(this, classType, baseInfo);
                classes.Add(classType, ci);
                return ci;
            }
        }

        public XPClassInfo GetClassInfo(object theObject) => GetClassInfo(theObject?.GetType());

        public void CollectClassInfos(params Type[] types)
        {
            foreach (var t in types) GetClassInfo(t);
        }

        public void CollectClassInfos(params Assembly[] assemblies)
        {
            foreach (var asm in assemblies)
                foreach (var t in asm.GetTypes().Where(IsPersistentType))
                    GetClassInfo(t);
        }

        /// <summary>
        /// Finds a class by full name, among the known classes first, then among the persistent
        /// types of the loaded assemblies; an empty assembly name matches any assembly.
        /// </summary>
        public virtual XPClassInfo QueryClassInfo(string assemblyName, string className)
        {
            bool Matches(string name) => string.IsNullOrEmpty(assemblyName) || name == assemblyName;
            lock (Sync)
            {
                var known = classes.Values.FirstOrDefault(c => c.FullName == className && Matches(c.AssemblyName));
                if (known != null) return known;
            }
            var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => Matches(a.GetName().Name))
                .Select(a => a.GetType(className)).FirstOrDefault(IsPersistentType);
            return type == null ? null : GetClassInfo(type);
        }

        internal static bool IsPersistentType(Type t) =>
            t != null && t.IsClass && !t.ContainsGenericParameters && typeof(IXPSimpleObject).IsAssignableFrom(t)
            && (t.Assembly != typeof(XPBaseObject).Assembly || t == typeof(XPObjectType));
    }

    public class ReflectionDictionary : XPDictionary { }

    public class XPClassInfo
    {
        private readonly List<Attribute> attributes;
        private readonly List<XPMemberInfo> ownMembers = new List<XPMemberInfo>();

        internal XPClassInfo(XPDictionary dictionary, Type classType, XPClassInfo baseClass)
        {
            Dictionary = dictionary;
            ClassType = classType;
            BaseClass = baseClass;
            attributes = classType.GetCustomAttributes(false).OfType<Attribute>().ToList();
            var names = new HashSet<string>();
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (var p in classType.GetProperties(flags))
            {
                if (p.GetIndexParameters().Length > 0 || p.Name.Contains(".")) continue;
                var accessor = p.GetGetMethod(true) ?? p.GetSetMethod(true);
                bool isPublic = accessor != null && accessor.IsPublic;
                if (!isPublic && !p.IsDefined(typeof(PersistentAttribute), true) && !p.IsDefined(typeof(AssociationAttribute), true)) continue;
                if (names.Add(p.Name)) ownMembers.Add(new ReflectionMemberInfo(this, p));
            }
            foreach (var f in classType.GetFields(flags))
                if (f.IsDefined(typeof(PersistentAttribute), false) && names.Add(f.Name)) ownMembers.Add(new ReflectionMemberInfo(this, f));
        }

        public XPDictionary Dictionary { get; }
        public Type ClassType { get; }
        public XPClassInfo BaseClass { get; }
        public string FullName => ClassType.FullName;
        public string AssemblyName => ClassType.Assembly.GetName().Name;
        public bool IsAbstract => ClassType.IsAbstract;
        public bool IsPersistent => !HasAttribute(typeof(NonPersistentAttribute));
        public Attribute[] Attributes { get { lock (attributes) return attributes.ToArray(); } }

        public bool HasAttribute(Type attributeType) => FindAttributeInfo(attributeType) != null;
        public Attribute FindAttributeInfo(Type attributeType) => Attributes.FirstOrDefault(attributeType.IsInstanceOfType);
        public void AddAttribute(Attribute attribute) { lock (attributes) attributes.Add(attribute); Dictionary.Changed(); }
        public void RemoveAttribute(Type attributeType) { lock (attributes) attributes.RemoveAll(attributeType.IsInstanceOfType); Dictionary.Changed(); }

        /// <summary>Own table unless mapped into the table of a persistent base class.</summary>
        public string TableName
        {
            get
            {
                if ((FindAttributeInfo(typeof(MapInheritanceAttribute)) as MapInheritanceAttribute)?.MapType == MapInheritanceType.ParentTable
                    && BaseClass != null && BaseClass.IsPersistent)
                    return BaseClass.TableName;
                var mapTo = (FindAttributeInfo(typeof(PersistentAttribute)) as PersistentAttribute)?.MapTo;
                return string.IsNullOrEmpty(mapTo) ? ClassType.Name : mapTo;
            }
        }

        private List<XPMemberInfo> members;
        private List<XPMemberInfo> persistentMembers;
        private Dictionary<string, XPMemberInfo> membersByName;
        private int membersVersion = -1;

        /// <summary>Own members first, then inherited ones that are not redeclared.</summary>
        public ICollection<XPMemberInfo> Members { get { BuildMembers(); return members; } }

        private void BuildMembers()
        {
            lock (ownMembers)
            {
                if (membersVersion == Dictionary.Version) return;
                var all = ownMembers.ToList();
                if (BaseClass != null)
                    all.AddRange(BaseClass.Members.Where(b => !all.Any(m => m.Name == b.Name)));
                membersByName = new Dictionary<string, XPMemberInfo>();
                foreach (var m in all) membersByName[m.Name] = m;
                members = all;
                persistentMembers = all.Where(m => m.IsPersistent).ToList();
                membersVersion = Dictionary.Version;
            }
        }

        public ICollection PersistentProperties { get { BuildMembers(); return persistentMembers; } }
        public IEnumerable<XPMemberInfo> CollectionProperties => Members.Where(m => m.IsCollection).ToList();
        public XPMemberInfo KeyProperty => Members.FirstOrDefault(m => m.IsKey);

        /// <summary>Every member the class shows, persistent or not.</summary>
        public IEnumerable<XPMemberInfo> GetAllProperties() => Members;

        public XPMemberInfo FindMember(string memberName)
        {
            BuildMembers();
            return memberName != null && membersByName.TryGetValue(memberName, out var m) ? m : null;
        }
        public XPMemberInfo GetMember(string memberName) =>
            FindMember(memberName) ?? throw new InvalidOperationException($"'{FullName}' has no member '{memberName}'.");

        public XPCustomMemberInfo CreateMember(string propertyName, Type propertyType, params Attribute[] attributes)
        {
            var m = new XPCustomMemberInfo(this, propertyName, propertyType, attributes);
            lock (ownMembers) ownMembers.Add(m);
            Dictionary.Changed();
            return m;
        }

        public object CreateNewObject(Session session) =>
            Activator.CreateInstance(ClassType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { session }, null);

        /// <summary>The topmost persistent class of the chain: objects under it share one key space.</summary>
        internal XPClassInfo IdentityRoot
        {
            get
            {
                var c = this;
                while (c.BaseClass != null && c.BaseClass.IsPersistent) c = c.BaseClass;
                return c;
            }
        }

        /// <summary>This class and its known subclasses that are stored.</summary>
        internal List<XPClassInfo> PersistentDescendants =>
            Dictionary.Classes.Where(c => c.IsPersistent && ClassType.IsAssignableFrom(c.ClassType)).ToList();

        public override string ToString() => FullName;
    }

    public abstract class XPMemberInfo
    {
        protected readonly List<Attribute> attributes;

        protected XPMemberInfo(XPClassInfo owner, string name, Type memberType, IEnumerable<Attribute> attributes)
        {
            Owner = owner;
            Name = name;
            MemberType = memberType;
            this.attributes = attributes.ToList();
        }

        public XPClassInfo Owner { get; }
        public string Name { get; }
        public Type MemberType { get; }
        public virtual bool IsPublic => true;
        public virtual bool IsReadOnly => false;
        public Attribute[] Attributes { get { lock (attributes) return attributes.ToArray(); } }

        public bool HasAttribute(Type attributeType) => FindAttributeInfo(attributeType) != null;
        public Attribute FindAttributeInfo(Type attributeType) => Attributes.FirstOrDefault(attributeType.IsInstanceOfType);
        public Attribute GetAttributeInfo(Type attributeType) => FindAttributeInfo(attributeType);
        public void AddAttribute(Attribute attribute) { lock (attributes) attributes.Add(attribute); Owner.Dictionary.Changed(); }
        public void RemoveAttribute(Type attributeType) { lock (attributes) attributes.RemoveAll(attributeType.IsInstanceOfType); Owner.Dictionary.Changed(); }

        public bool IsKey => HasAttribute(typeof(KeyAttribute));
        public bool IsAutoGenerate => (FindAttributeInfo(typeof(KeyAttribute)) as KeyAttribute)?.AutoGenerate == true;
        public bool IsCollection => typeof(XPBaseCollection).IsAssignableFrom(MemberType);
        public bool IsAssociation => HasAttribute(typeof(AssociationAttribute));
        public bool IsAssociationList => IsCollection && IsAssociation;
        public bool IsAggregated => HasAttribute(typeof(AggregatedAttribute));
        public bool IsManyToMany => IsAssociationList && GetAssociatedMember()?.IsCollection == true;
        public bool IsAliased => HasAttribute(typeof(PersistentAliasAttribute));
        public string AliasExpression => (FindAttributeInfo(typeof(PersistentAliasAttribute)) as PersistentAliasAttribute)?.AliasExpression;
        public ValueConverter Converter => (FindAttributeInfo(typeof(ValueConverterAttribute)) as ValueConverterAttribute)?.Converter;
        public string AssociationName => (FindAttributeInfo(typeof(AssociationAttribute)) as AssociationAttribute)?.Name;

        /// <summary>Column name: the Persistent attribute's MapTo, else the member name.</summary>
        public string MappingField
        {
            get
            {
                var mapTo = (FindAttributeInfo(typeof(PersistentAttribute)) as PersistentAttribute)?.MapTo;
                return string.IsNullOrEmpty(mapTo) ? Name : mapTo;
            }
        }

        /// <summary>The class info of the referenced persistent class, null for plain values.</summary>
        public XPClassInfo ReferenceType =>
            !IsCollection && XPDictionary.IsPersistentType(MemberType) ? Owner.Dictionary.GetClassInfo(MemberType) : null;

        /// <summary>Element class of an association collection.</summary>
        public XPClassInfo CollectionElementType
        {
            get
            {
                if (!IsCollection) return null;
                for (var t = MemberType; t != null; t = t.BaseType)
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(XPCollection<>))
                        return Owner.Dictionary.GetClassInfo(t.GetGenericArguments()[0]);
                return null;
            }
        }

        protected virtual bool CanWrite => true;

        private List<XPMemberInfo> subMembers;

        /// <summary>Fields of a struct member, each kept in its own column (a composite key).</summary>
        public IList<XPMemberInfo> SubMembers => subMembers ?? (subMembers =
            MemberType.IsValueType && !StorageValues.IsStorable(MemberType)
                ? MemberType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(PersistentAttribute), false))
                    .Select(f => (XPMemberInfo)new ReflectionMemberInfo(Owner, f)).ToList()
                : new List<XPMemberInfo>());

        public bool IsStruct => SubMembers.Count > 0;

        /// <summary>The members that have a column: the fields of a struct member, else the member itself.</summary>
        internal IEnumerable<XPMemberInfo> ColumnMembers => IsStruct ? SubMembers : new[] { this };

        /// <summary>Stored when writable or marked Persistent, not marked NonPersistent, of a storable type.</summary>
        public bool IsPersistent =>
            !IsCollection && !IsAliased && !HasAttribute(typeof(NonPersistentAttribute))
            && (CanWrite || HasAttribute(typeof(PersistentAttribute)))
            && (ReferenceType != null || Converter != null || StorageValues.IsStorable(MemberType) || IsStruct);

        /// <summary>The member on the other side of the association.</summary>
        public XPMemberInfo GetAssociatedMember()
        {
            if (!IsAssociation) return null;
            var name = AssociationName;
            XPClassInfo other = IsCollection ? CollectionElementType : ReferenceType;
            if (other == null) return null;
            return other.Members.FirstOrDefault(m => m != this && m.IsAssociation
                && (string.IsNullOrEmpty(name) ? string.IsNullOrEmpty(m.AssociationName) : m.AssociationName == name)
                && (m.IsCollection ? m.CollectionElementType : m.ReferenceType) is XPClassInfo back
                && (back.ClassType.IsAssignableFrom(Owner.ClassType) || Owner.ClassType.IsAssignableFrom(back.ClassType)));
        }

        public abstract object GetValue(object theObject);
        public abstract void SetValue(object theObject, object theValue);

        public override string ToString() => Name;
    }

    internal sealed class ReflectionMemberInfo : XPMemberInfo
    {
        private readonly PropertyInfo propertyInfo;
        private readonly FieldInfo fieldInfo;

        public ReflectionMemberInfo(XPClassInfo owner, PropertyInfo p)
            : base(owner, p.Name, p.PropertyType, Attribute.GetCustomAttributes(p, true)) { propertyInfo = p; }

        public ReflectionMemberInfo(XPClassInfo owner, FieldInfo f)
            : base(owner, f.Name, f.FieldType, Attribute.GetCustomAttributes(f, true)) { fieldInfo = f; }

        public override bool IsPublic => propertyInfo != null ? (propertyInfo.GetGetMethod(true) ?? propertyInfo.GetSetMethod(true)).IsPublic : fieldInfo.IsPublic;
        public override bool IsReadOnly => propertyInfo != null && propertyInfo.GetSetMethod() == null;
        protected override bool CanWrite => fieldInfo != null || propertyInfo.GetSetMethod(true) != null;

        public override object GetValue(object theObject) =>
            propertyInfo != null ? propertyInfo.GetGetMethod(true)?.Invoke(theObject, null) : fieldInfo.GetValue(theObject);

        /// <summary>Sets through the setter of any visibility; a member without one is left as it is.</summary>
        public override void SetValue(object theObject, object theValue)
        {
            theValue = StorageValues.ChangeType(theValue, MemberType);
            if (fieldInfo != null) fieldInfo.SetValue(theObject, theValue);
            else propertyInfo.GetSetMethod(true)?.Invoke(theObject, new[] { theValue });
        }
    }

    /// <summary>A member added at run time; its value is kept by the object.</summary>
    public class XPCustomMemberInfo : XPMemberInfo
    {
        public XPCustomMemberInfo(XPClassInfo owner, string propertyName, Type propertyType, params Attribute[] attributes)
            : base(owner, propertyName, propertyType, attributes ?? new Attribute[0]) { }

        public override object GetValue(object theObject) => ((XPBaseObject)theObject).GetCustomValue(Name);
        public override void SetValue(object theObject, object theValue) =>
            ((XPBaseObject)theObject).SetCustomValue(Name, StorageValues.ChangeType(theValue, MemberType));
    }

    /// <summary>Converts member values to the form kept in the store and back.</summary>
    public abstract class ValueConverter
    {
        public abstract Type StorageType { get; }
        public abstract object ConvertToStorageType(object value);
        public abstract object ConvertFromStorageType(object value);
    }
}

namespace DevExpress.Xpo.Metadata.Helpers
{
    /// <summary>Members the mapping adds for its own bookkeeping.</summary>
    public abstract class ServiceField : XPMemberInfo
    {
        protected ServiceField(XPClassInfo owner, string name, Type type) : base(owner, name, type, new Attribute[0]) { }
    }
}
