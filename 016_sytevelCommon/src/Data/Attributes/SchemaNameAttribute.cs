using System;

namespace sytevel.Common.Data.Attributes
{
    /// <summary>
    /// Attribute to specify the schema name of a property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class SchemaNameAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaNameAttribute"/> class.
        /// </summary>
        /// <param name="name">The schema name.</param>
        public SchemaNameAttribute(string name)
        {
            // The name is stored as given, and null or empty is not rejected. AllowMultiple =
            // false permits one name per member.
            Name = name;
        }

        /// <summary>
        /// Gets the schema name.
        /// </summary>
        public string Name { get; }
    }
}
