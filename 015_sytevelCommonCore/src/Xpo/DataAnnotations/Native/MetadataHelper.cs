using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;

namespace sytevel.Common.Core.Xpo.DataAnnotations.Native
{
    /// <summary>
    /// Runs the static BuildMetadata(XPMetadataBuilder&lt;X&gt;) methods of a type and of its base
    /// types (base first) once per type, and hands out the attributes declared there per property.
    /// </summary>
    public static class MetadataHelper
    {
        private static readonly ConcurrentDictionary<Type, Dictionary<string, List<Attribute>>> cache = new ConcurrentDictionary<Type, Dictionary<string, List<Attribute>>>();

        /// <summary>
        /// The attributes of the property; empty when none are declared.
        /// </summary>
        public static IEnumerable<Attribute> GetExternalAndFluentAPIAttributes(Type type, string propertyName)
        {
            return GetMetadata(type).TryGetValue(propertyName, out var attributes) ? attributes : Enumerable.Empty<Attribute>();
        }

        /// <summary>
        /// The names of the properties that have declared attributes.
        /// </summary>
        public static IEnumerable<string> GetFluentAPIPropertyNames(Type type)
        {
            return GetMetadata(type).Keys;
        }

        private static Dictionary<string, List<Attribute>> GetMetadata(Type type)
        {
            return cache.GetOrAdd(type, BuildMetadata);
        }

        private static Dictionary<string, List<Attribute>> BuildMetadata(Type type)
        {
            var result = new Dictionary<string, List<Attribute>>();

            var hierarchy = new List<Type>();
            for (var current = type; current != null; current = current.BaseType)
            {
                hierarchy.Insert(0, current);
            }

            foreach (var current in hierarchy)
            {
                var method = current.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == "BuildMetadata" && m.GetParameters().Length == 1
                        && m.GetParameters()[0].ParameterType.IsGenericType
                        && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(XPMetadataBuilder<>));
                if (method == null || method.ContainsGenericParameters)
                {
                    continue;
                }

                Type builderType = method.GetParameters()[0].ParameterType;
                object builder = Activator.CreateInstance(builderType);
                method.Invoke(null, new[] { builder });

                var properties = (IEnumerable<KeyValuePair<string, IEnumerable<Attribute>>>)builderType
                    .GetMethod("GetPropertyAttributes", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(builder, null);
                foreach (var property in properties)
                {
                    if (!result.TryGetValue(property.Key, out var attributes))
                    {
                        attributes = new List<Attribute>();
                        result.Add(property.Key, attributes);
                    }

                    attributes.AddRange(property.Value);
                }
            }

            return result;
        }
    }
}
