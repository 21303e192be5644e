/*
 * Holds the name, position and CLR type of one database column. All three are set once in the
 * constructor, and the private setters keep them fixed after that.
 */
using System;

namespace sytevel.Common.Core.Xpo.DB
{
   public class DBColumnInfo
   {
      public DBColumnInfo(string name, int index, Type type)
      {
         this.Name = name;
         this.Index = index;
         this.Type = type;
      }
      #region properties
      public string Name
      {
         get; 
         private set;
      }

      public int Index
      {
         get; 
         private set;
      }
      public Type Type
      {
         get; 
         private set;
      }
      #endregion
   }
}
