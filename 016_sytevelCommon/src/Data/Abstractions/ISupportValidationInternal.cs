/*
 * Returns IValidationRule lists in a ConcurrentDictionary keyed by string; its attributes hide it
 * from designers and IntelliSense.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;

namespace sytevel.Common.Data.Abstractions
{
   [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
   public interface ISupportValidationInternal
   {
      ConcurrentDictionary<string, IList<IValidationRule>> GetValidationRules();
   }
}
