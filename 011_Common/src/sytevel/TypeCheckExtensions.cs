using System;

namespace sytevel
{
    /// <summary>
    /// Typprüfungen für beliebige Objekte. Liegt im Wurzelnamensraum, damit die Aufrufer ohne
    /// zusätzliche using-Anweisung darauf zugreifen können.
    /// </summary>
    public static class TypeCheckExtensions
    {
        /// <summary>
        /// Prüft, ob das Objekt eine Instanz des angegebenen Typs ist.
        /// </summary>
        public static bool IsInstanceOf<T>(this object instance)
        {
            return instance is T;
        }

        /// <summary>
        /// Prüft, ob das Objekt eine Instanz des angegebenen Typs ist. Ist das Objekt selbst ein
        /// <see cref="Type"/> (z.B. PropertyInfo.PropertyType), wird geprüft, ob dieser Typ dem
        /// angegebenen Typ zugewiesen werden kann.
        /// </summary>
        public static bool IsInstanceOf(this object instance, Type type)
        {
            if (instance == null || type == null)
            {
                return false;
            }

            return type.IsInstanceOfType(instance) || (instance is Type instanceType && type.IsAssignableFrom(instanceType));
        }
    }
}
