using System;

namespace sytevel.Common.Core.Xpo.Attributes
{
    /// <summary>
    /// Marks an entity class that lives only in the in-memory data layer; the database dictionaries
    /// leave it out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InMemoryEntityAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the context type that lists the values selectable for the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EntityContextAttribute : Attribute
    {
        public EntityContextAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }
    }

    /// <summary>
    /// Names the auto-complete context that supplies the suggestions for the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoCompleteContextAttribute : Attribute
    {
        public AutoCompleteContextAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }
    }

    /// <summary>
    /// The member keeps the clone's own value when an entity is cloned.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreCloneAttribute : Attribute
    {
    }

    /// <summary>
    /// The member is searched by the full-text search.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DBFullTextSearchIndexAttribute : Attribute
    {
    }

    /// <summary>
    /// The member is left out when an entity is copied.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreKopieren : Attribute
    {
    }

    /// <summary>
    /// Marks the root class of an entity tree.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EntityRootAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a class as child of the root type, reached through the named property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class EntityChildAttribute : Attribute
    {
        public EntityChildAttribute(Type rootType, string propertyName)
        {
            RootType = rootType;
            PropertyName = propertyName;
        }

        public Type RootType { get; private set; }

        public string PropertyName { get; private set; }
    }

    /// <summary>
    /// Exports the class or property under the given caption.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; private set; }
    }

    /// <summary>
    /// Export of personal data (data protection request).
    /// </summary>
    public class DSGVOExportAttribute : ExportAttribute
    {
        public DSGVOExportAttribute(string caption) : base(caption)
        {
        }
    }
}
