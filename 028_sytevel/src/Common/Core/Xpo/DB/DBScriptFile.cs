/*
 * Loads an SQL script from disk, collects the named parameters that the script actually uses, and
 * runs the script as one non-query command on the data layer given to the constructor. A file with
 * a .cql extension is decrypted while it is loaded. ReadScriptFile has to run before AddParameter
 * or ExecuteScript, because both read SqlScript and FileInfo. ExecuteScriptAsync only moves the
 * synchronous ExecuteScript onto a pool thread. Disposing this object also disposes that data
 * layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using DevExpress.Xpo;

using NLog;

using sytevel.Common.Core.Extensions;
using sytevel.Common.Extensions;

namespace sytevel.Common.Core.Xpo.DB
{
   /// <summary>
   /// Lädt ein sql oder cql Script und führt es aus
   /// </summary>
   public class DBScriptFile : IDisposable
   {
      #region member
      private static Logger logger = LogManager.GetCurrentClassLogger();

      private Dictionary<string, Object> parameters;
      #endregion

      #region ctor
      public DBScriptFile(IDBDataLayer dataLayer)
      {
         this.DataLayer = dataLayer;
         this.parameters = new Dictionary<string, object>();
      }
      #endregion

      #region properties
      public IDBDataLayer DataLayer
      {
         get; 
         private set;
      }

      public FileInfo FileInfo
      {
         get;
         private set;
      }

      public string SqlScript
      {
         get; 
         private set;
      }

      /// <summary>
      /// gibt an, ob die Datei verschlüsselt ist
      /// </summary>
      public bool IsEncrypted
      {
         get
         {
            // The extension check ignores case, so both 'x.cql' and 'x.CQL' count as encrypted.
            // Before any file has been read, FileInfo is null and the result is false.
            if (this.FileInfo != null && String.Equals(this.FileInfo.Extension, ".CQL", StringComparison.OrdinalIgnoreCase))
            {
               return true;
            }

            return false;
         }
      }
      #endregion

      #region methods
      public void ReadScriptFile(String file)
      {
         if (!File.Exists(file))
         {
            throw new FileNotFoundException(String.Format("Die Scriptdatei '{0}' existiert nicht.", file));
         }

         this.FileInfo = new FileInfo(file);
         String content = File.ReadAllText(this.FileInfo.FullName, System.Text.Encoding.UTF8);
            
         if (this.IsEncrypted)
         {
            // The text is decrypted with a key literal built into the code, and the decrypted text
            // becomes SqlScript.
            this.SqlScript = content.Decrypt("SCRIPT_ENCRYPTION_KEY_PLACEHOLDER".ToSecureString());
         }
         else
         {
            this.SqlScript = content;
         }
      }

      public async Task ExecuteScriptAsync(System.Threading.CancellationToken cancellationToken)
      {
         await Task.Run(() =>
         {
            this.ExecuteScript();
         }, cancellationToken);
      }

      public virtual void ExecuteScript()
      {
         using (ExplicitUnitOfWork unitOfWork = new ExplicitUnitOfWork(this.DataLayer))
         {
            // Keys and Values of the same Dictionary enumerate in matching order. That is what
            // pairs each name with its value in the two arrays.
            var parameterNames = this.parameters.Keys.ToArray();
            var parameterValues = this.parameters.Values.ToArray();

            // Every %DATADIR%, matched without regard to case, is replaced by the data layer's
            // DataSourceDirectory before the whole script runs as a single command. The unit of
            // work is disposed when the using block ends.
            unitOfWork.ExecuteNonQuery(this.SqlScript.ReplaceAll(new[] { "%DATADIR%" }, new[] { this.DataLayer.DataSourceDirectory }, StringComparison.OrdinalIgnoreCase), parameterNames, parameterValues);
         }
      }

      public void AddParameter(string parameterName, object parameterValue)
      {
         if (String.IsNullOrEmpty(parameterName))
         {
            throw new ArgumentNullException("parameterName");
         }

         // Names are normalized, for example 'id' becomes ':ID' and ':id' also becomes ':ID' with
         // a single colon.
         parameterName = parameterName.ToUpper();

         if (!parameterName.StartsWith(":"))
         {
            parameterName = String.Format(":{0}", parameterName);
         }

         // A parameter whose name does not appear in the script is dropped without notice. A
         // second call with the same normalized name keeps the first value.
         if (!this.parameters.ContainsKey(parameterName) && SqlScript.Contains(parameterName, StringComparison.OrdinalIgnoreCase))
         {
            this.parameters.Add(parameterName, parameterValue);
            logger.Trace("Script File: '{0}', Parameter: '{1}', Value: '{2}'", this.FileInfo.Name, parameterName, parameterValue);
         }
      }

      public void Dispose()
      {
         if (this.DataLayer != null)
         {
            this.DataLayer.Dispose();
         }
      }
      #endregion
   }
}
