using System;

namespace sytevel.Common.Data.Attributes
{
   /// <summary>
   /// Controls how an interface appears as a schema element; Name doubles as file name.
   /// </summary>
   [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
   public sealed class SchemaTypeAttribute : Attribute
   {
      public SchemaTypeAttribute()
      {
      }

      /// <summary>
      /// Der sog. Alias für das Schema-Element (nur die Objektbezeichnung, OHNE List&lt;&gt;)! Optional -> wird außerdem in der Schema-Generierung auch als Dateiname verwendet.
      /// </summary>
      public string Name { get; set; }

      /// <summary>
      /// Gibt an, ob auch eine List&lt;Type&gt; beim generieren berücksichtigt werden soll - Default true
      /// </summary>
      public bool IncludeListOfType { get; set; } = true;
   }
}
