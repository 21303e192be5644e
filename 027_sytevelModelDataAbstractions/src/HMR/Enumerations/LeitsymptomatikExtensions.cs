/*
 * Turns a set of Leitsymptomatik values into a string with one "1" for each of a, b, c and x that
 * the set contains. For example, {a, c} gives "11" and an empty set gives "".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sytevel.Common.Attributes;

namespace sytevel.Model.Data.Abstractions.HMR.Enumerations
{
  public static class LeitsymptomatikExtensions
  {
    public static string ToMLAKennzeichen(this IEnumerable<Leitsymptomatik> leitsymptomatiken)
    {
      // A null sequence throws from Enumerable.Contains, and duplicate values in the input still
      // add only one digit per value.
      var retVal = string.Empty;

      if (leitsymptomatiken.Contains(Leitsymptomatik.a))
        retVal += "1";

      if (leitsymptomatiken.Contains(Leitsymptomatik.b))
        retVal += "1";

      if (leitsymptomatiken.Contains(Leitsymptomatik.c))
        retVal += "1";

      if (leitsymptomatiken.Contains(Leitsymptomatik.x))
        retVal += "1";

      return retVal;
    }
  }
}
