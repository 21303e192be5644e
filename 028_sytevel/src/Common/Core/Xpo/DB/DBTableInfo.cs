/*
 * Describes one database table by its name and a list of column names. The list starts empty,
 * callers fill it, and the name can be reassigned later.
 */
using System.Collections.Generic;

namespace sytevel.Common.Core.Xpo.DB
{
   public class DBTableInfo
   {
      public DBTableInfo(string tableName)
      {
         this.Name = tableName;
         this.ColumnNames = new List<string>();
      }
      
      #region properties
      public string Name
      {
         get; 
         set;
      }

      public List<string> ColumnNames
      {
         get;
         private set;
      }
      #endregion
   }
}
