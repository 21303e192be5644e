/*
 * Builds thread-safe data layers that keep their tables in process memory instead of in a
 * database. Each overload creates a new InMemoryDataStore with the given auto-create option and
 * pairs it with an XPO dictionary. The dictionary comes from an array of types, from a single
 * type, from the generic TEntity and TAttribute pair, or from a ready-made dictionary. Because
 * every call creates its own store, layers from separate calls never share data.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System;
using DevExpress.Xpo.Metadata;

namespace sytevel.Common.Core.Xpo
{
    public abstract class InMemoryConnectionHelper
    {
        public static IDBDataLayer GetInMemoryDataLayer(Type[] persistentObjectTypes, AutoCreateOption autocreateOption)
        {
            // AutoCreateOption controls whether the store may create the tables needed by the
            // dictionary's classes; a new in-memory store starts empty.
            IDataStore provider = new InMemoryDataStore(autocreateOption);
            var dict = XPReflectionDictionary.GetDictionary(persistentObjectTypes);
            return new InMemoryDataLayer(dict, provider);
        }

        public static IDBDataLayer GetInMemoryDataLayer(Type persistentObjectType, AutoCreateOption autocreateOption)
        {
            IDataStore provider = new InMemoryDataStore(autocreateOption);
            var dict = XPReflectionDictionary.GetDictionary(persistentObjectType, true);
            return new InMemoryDataLayer(dict, provider);
        }

        public static IDBDataLayer GetInMemoryDataLayer<TEntity, TAttribute>(AutoCreateOption autocreateOption) where TEntity : class, IEntity where TAttribute : Attribute
        {
            IDataStore provider = new InMemoryDataStore(autocreateOption);
            var dict = XPReflectionDictionary.GetDictionary<TEntity, TAttribute>(true);
            return new InMemoryDataLayer(dict, provider);
        }

        public static IDBDataLayer GetInMemoryDataLayer(XPDictionary dictionary, AutoCreateOption autocreateOption)
        {
            IDataStore provider = new InMemoryDataStore(autocreateOption);
            return new InMemoryDataLayer(dictionary, provider);
        }
    }
}
