using System;

namespace sytevel.Common.Data.Enumerations
{
   public enum ExecutionContext
   {
      Frontend = 0,

      /// <summary>
      /// Same value as Frontend, so both names compare equal.
      /// </summary>
      [Obsolete("Use Frontend instead - will be removed in future")]
      Always = 0,

      Middleware = 1,

      Backend = 2
   }
}
