/*
 * Holds the registration, login and full name for one session. Only code in the same assembly can
 * set these values, and editors hide the type from code completion.
 */
using System;
using System.ComponentModel;

namespace sytevel.Service.Core.Security
{
   /// <summary>
   /// enthält die Daten pro Session
   /// </summary>
   [EditorBrowsable(EditorBrowsableState.Never)]
   public sealed class SessionData
   {
      public String Registration { get;  internal set; }
      public String Login { get;  internal set; }
      public String FullName { get;  internal set; }
   }
}
