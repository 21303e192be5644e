/*
 * Appends each item of one Collection<T> to the end of another, in the source's enumeration order
 * and keeping duplicates. A null target throws, and a null source adds nothing.
 */
using System;
using System.Collections.ObjectModel;

namespace sytevel.Model.Data.Abstractions.Abstract.Extensions
{
  public static class CollectionExtensions
  {
    public static void AddRange<T>(this Collection<T> collection, Collection<T> add)
    {
      if (collection is null)
        throw new ArgumentNullException(nameof(collection));

      if (add is null)
        return;

      foreach (var item in add)
        collection.Add(item);
    }
  }
}
