using System.Collections.Generic;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für eine Liste.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Kopiert eine <see cref="System.Collections.Generic.IEnumerable`1"/>.
        /// </summary>
        /// <typeparam name="T">Typ T.</typeparam>
        /// <param name="sourceList">Die zu kopierende Liste.</param>
        /// <returns>Eine kopierte Liste.</returns>
        public static IList<T> Copy<T>(this IList<T> sourceList)
        {
            if (sourceList == null)
            {
                throw new System.ArgumentNullException(nameof(sourceList));
            }

            IList<T> destinationList = new List<T>();

            foreach (var item in sourceList)
            {
                destinationList.Add(item);
            }

            return destinationList;
        }

        /// <summary>
        /// Führt die Elemente der zweiten Liste mit der ersten zusammen.
        /// </summary>
        /// <typeparam name="T">Der Typ der Elemente in den Listen.</typeparam>
        /// <param name="destinationList">Die Liste in die die Elemente geführt werden sollen.</param>
        /// <param name="sourceList">Die Liste der Elemente die geführt werden sollen.</param>
        /// <returns>Die zusammengeführte Liste.</returns>
        public static IList<T> Merge<T>(this IList<T> destinationList, IList<T> sourceList)
        {
            if (sourceList == null)
            {
                throw new System.ArgumentNullException(nameof(sourceList));
            }

            if (destinationList == null)
            {
                // With a null destination the source list itself is returned, not a copy.
                return sourceList;
            }

            foreach (var item in sourceList)
            {
                // Items already present are skipped, while duplicates already in the destination
                // stay; the destination list is changed in place.
                if (!destinationList.Contains(item))
                {
                    destinationList.Add(item);
                }
            }

            return destinationList;
        }
    }
}
