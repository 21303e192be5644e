using System;
using System.Collections.Generic;
using System.Linq;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für LINQ.
    /// </summary>
    public static class LinqExtensions
    {
        /// <summary>
        /// Sortiert die Elemente einer Sequenz in aufsteigender Reihenfolge nach eine Gewichtung.
        /// </summary>
        /// <typeparam name="TSource">Der Typ der Elemente in source.</typeparam>
        /// <typeparam name="TKey">Der Typ des von keySelector zurückgegebenen Schlüssels.</typeparam>
        /// <param name="source">Eine zu sortierende Sequenz.</param>
        /// <param name="keySelector">Eine Funktion zum Extrahieren eines Schlüssels aus einem Element.</param>
        /// <param name="weighting">Gewichtungsfunktion.</param>
        /// <returns>Ein <see cref="T:System.Linq.IOrderedEnumerable`1"/> dessen Elemente der Schlüssel-Gewichten sortiert sind.</returns>
        public static IOrderedEnumerable<TSource> OrderByWeight<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TKey, int> weighting) where TKey : IComparable
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Weights are computed once per distinct item, keyed by the item's equality; a null
            // item throws in the Dictionary.
            Dictionary<TSource, int> order = new Dictionary<TSource, int>();
            foreach (TSource item in source)
            {
                if (!order.ContainsKey(item))
                {
                    order.Add(item, weighting.Invoke(keySelector.Invoke(item)));
                }
            }

            // OrderBy is stable, so items of equal weight keep their source order; source is
            // enumerated again here.
            return source.OrderBy(s => order[s]);
        }

        /// <summary>
        /// Verbindet die Abfragen miteinander.
        /// </summary>
        /// <typeparam name="T">Rückgabe Typ.</typeparam>
        /// <param name="queries">Auflistung der Abfragen.</param>
        /// <returns>Auflistung der Ergebnisse.</returns>
        public static IEnumerable<T> ToMergedList<T>(this IEnumerable<IQueryable<T>> queries)
        {
            if (queries == null)
            {
                throw new System.ArgumentNullException(nameof(queries));
            }

            IEnumerable<T> result = null;

            // Each query is run right away by ToList.
            foreach (IQueryable<T> query in queries)
            {
                if (result == null)
                {
                    result = query.ToList();
                }
                else
                {
                    // Union removes duplicates across and within the lists, but the chain stays
                    // lazy until the caller enumerates.
                    result = result.Union(query.ToList());
                }
            }

            // Returns null, not an empty sequence, when no queries are given.
            return result;
        }
    }
}
