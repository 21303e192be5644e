/*
 * A thread-safe XPO data layer that reformats full-text search terms before queries reach the
 * store, and disposes extra objects handed to it when it is disposed itself. SelectData looks at
 * conditions that are either a single function operator or a group whose direct operands are
 * function operators. For function calls named 'Search', it lets FullTextSearch rewrite the term
 * in place. ConnectionString and DataSourceDirectory throw NotSupportedException here, and
 * ClearConnectionPool does nothing. All three are virtual, so derived classes can supply them.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

using NLog;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Search;

namespace sytevel.Service.Core.Xpo
{
   /// <summary>
   /// SQLite Lokale Datenbank
   /// </summary>
   public class DBDataLayer : ThreadSafeDataLayer, IDBDataLayer
   {
      #region members
      private static Logger logger = LogManager.GetCurrentClassLogger();
      #endregion

      #region ctor
      public DBDataLayer(XPDictionary dictionary, IDataStore provider, IDisposable[] objectsToDisposeOnDisconnect)
         : base(dictionary, provider)
      {
         this.ObjectsToDisposeOnDisconnect = objectsToDisposeOnDisconnect;
      }
      #endregion

      #region properties
      /// <summary>
      /// When true, Dispose calls ClearConnectionPool after each object it disposes, not once at
      /// the end.
      /// </summary>
      public bool ClearOnDispose { get; set; }
      public IDisposable[] ObjectsToDisposeOnDisconnect { get; private set; }

      IDataStore IDBDataLayer.ConnectionProvider
      {
         get { return base.ConnectionProvider; }
      }

      public virtual System.Security.SecureString ConnectionString
      {
         get { throw new NotSupportedException(); }
      }

      public virtual string DataSourceDirectory
      {
         get { throw new NotSupportedException(); }
      }
      #endregion

      #region methods
      protected virtual void ClearConnectionPool()
      {
      }

      /// <summary>
      /// Formatiert die SearchTerm Parameter in Sucheingaben, um die Suchabfrage zu erweitern
      /// </summary>
      public override SelectedData SelectData(params SelectStatement[] selects)
      {
         // The type checks are exact, so subclasses of FunctionOperator or GroupOperator are
         // skipped. For a group, only its top-level operands are visited, never nested groups.
         foreach (SelectStatement select in selects.Where(s => s.Condition != null && s.Condition.GetType() == typeof(FunctionOperator)))
         {
            FunctionOperator funcOp = select.Condition as FunctionOperator;
            this.FormatSearchTermOperandValue(funcOp);
         }

         foreach (SelectStatement select in selects.Where(s => s.Condition != null && s.Condition.GetType() == typeof(GroupOperator)))
         {
            foreach (CriteriaOperator operand in (select.Condition as GroupOperator).Operands.Where(o => o.GetType() == typeof(FunctionOperator)))
            {
               FunctionOperator funcOp = (FunctionOperator)operand;
               this.FormatSearchTermOperandValue(funcOp);
            }
         }

         return base.SelectData(selects);
      }

      private void FormatSearchTermOperandValue(FunctionOperator functionOperator)
      {
         // A call is recognized when its first operand is the value 'Search'. The third operand is
         // then taken as the search term, so such a call needs at least three operands with a
         // string in that position.
         if (functionOperator.Operands[0] != null &&
             functionOperator.Operands[0].GetType() == typeof(OperandValue) &&
             (functionOperator.Operands[0] as OperandValue).Value.Equals("Search"))
         {
            var searchTerm = functionOperator.Operands[2] as OperandValue;
            // The term is replaced on the operator object itself, so the statements passed on to
            // base.SelectData carry the formatted value.
            searchTerm.Value = FullTextSearch.FormatSearchTerm(this, (string)searchTerm.Value);
         }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            logger.Debug("disposing '{0}'", this.GetType());

            if (this.ObjectsToDisposeOnDisconnect != null)
            {
               foreach (IDisposable obj in this.ObjectsToDisposeOnDisconnect)
               {
                  logger.Debug("disposing {0}", obj);
                  obj.Dispose();

                  if (this.ClearOnDispose)
                  {
                     logger.Debug("clear connection pool");
                     this.ClearConnectionPool();
                  }
               }

               // Setting the array to null keeps a second Dispose from disposing the same objects
               // again.
               this.ObjectsToDisposeOnDisconnect = null;
            }
         }

         // The base class is disposed on both the disposing and the finalizer path, after the
         // extra objects have been released.
         base.Dispose(disposing);
      }
      #endregion
   }
}
