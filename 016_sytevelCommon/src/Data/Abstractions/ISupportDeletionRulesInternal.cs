/*
 * Returns an object's IDeletionRule list; the Browsable and EditorBrowsable attributes hide it
 * from designers and IntelliSense.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace sytevel.Common.Data.Abstractions
{
   [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
   public interface ISupportDeletionRulesInternal
   {
      IList<IDeletionRule> GetDeletionRules();
   }
}
