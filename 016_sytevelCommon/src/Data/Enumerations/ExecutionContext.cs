using System;

namespace sytevel.Common.Data.Enumerations
{
   /// <summary>
   /// A rule runs only when its context is at or below the context of the object it checks
   /// (rule.ExecutionContext &lt;= object.ExecutionContext). Frontend rules therefore run
   /// everywhere, and NotDefined, the context of every entity that does not set one, is the
   /// highest value, so such an entity runs every rule registered on it.
   /// </summary>
   public enum ExecutionContext
   {
      Frontend = 0,

      /// <summary>
      /// Same value as Frontend, so both names compare equal.
      /// </summary>
      [Obsolete("Use Frontend instead - will be removed in future")]
      Always = 0,

      Middleware = 1,

      Backend = 2,

      Default = 3,

      Client = 4,

      Interactive = 5,

      Model = 6,

      BusinessLayer = 7,

      Service = 8,

      Save = 9,

      NotDefined = 10
   }
}
