/*
 * Makes sure the XPO object-type table has a row for each persistent class marked with
 * DBObjectTypeAttribute, using the attribute's value as the row's Oid. VerifyObjectTypeTable opens
 * a unit of work on the given data layer, runs GetXPObjectTypes inside one transaction and then
 * commits, so all inserts and updates are stored together. GetXPObjectTypes looks up existing rows
 * by Oid. It creates the rows that are not found and rewrites the type and assembly names of the
 * rows that are. A found row counts as updated only when the unit of work marks it to be saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

using NLog;

using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Common.Core.Xpo.DB
{
   public static class XPObjectTypeTable
   {
      #region member
      private static Logger logger = LogManager.GetCurrentClassLogger();
      #endregion

      #region methods
      /// <summary>
      /// erstellt Einträge für XPObjectType, falls der Service diese noch nicht angelegt hat
      /// </summary>
      public static void VerifyObjectTypeTable(IDataLayer dataLayer, XPDictionary persistentObjectsDictionary)
      {
         // disable global singleton datalayer
         XpoDefault.DataLayer = null;
         
         // This unit of work uses the data layer passed in as an argument, not the global default
         // that was just cleared.
         using (UnitOfWork unitOfWork = new UnitOfWork(dataLayer))
         {
            // Both counters are filled by GetXPObjectTypes through out parameters and are used
            // only for the log line.
            int recordsUpdated = 0, recordsAdded = 0;

            unitOfWork.BeginTransaction();
            GetXPObjectTypes(persistentObjectsDictionary, unitOfWork, out recordsUpdated, out recordsAdded);
            unitOfWork.CommitTransaction();

            logger.Debug("XPObjectType Table verified. Records updated '{0}', Records added '{1}'", recordsUpdated, recordsAdded);
         }
      }

      /// <summary>
      /// Returns the rows it created or changed. A class is considered only if it declares
      /// DBObjectTypeAttribute itself, is not abstract and carries PersistentAttribute, which may
      /// also come from a base class.
      /// </summary>
      private static List<XPObjectType> GetXPObjectTypes(XPDictionary dictionary, UnitOfWork unitOfWork, out int recordsUpdated, out int recordsAdded)
      {
         var types = new List<XPObjectType>();
         recordsUpdated = 0;
         recordsAdded = 0;
         // Each FirstOrDefault call below runs a separate lookup through this query, one per
         // qualifying class.
         var objectTypes = new XPQuery<XPObjectType>(unitOfWork);

         var dictionaryTypes = new List<Type>();

         foreach (XPClassInfo classInfo in dictionary.Classes)
         {
            if (classInfo.ClassType != typeof(DevExpress.Xpo.XPObjectType) && classInfo.ClassType != typeof(XPObjectType))
            {
               dictionaryTypes.Add(classInfo.ClassType);
            }
         }

         foreach (Type type in dictionaryTypes)
         {
            // Passing false accepts only an attribute declared on the class itself. The
            // PersistentAttribute check below passes true, so an inherited attribute is accepted
            // there.
            object[] attributes = type.GetCustomAttributes(typeof(DBObjectTypeAttribute), false);
            if (attributes.Length > 0 && !type.IsAbstract && type != typeof(XPObjectType))
            {
               object[] persistentClassAttributes = type.GetCustomAttributes(typeof(PersistentAttribute), true);
               if (persistentClassAttributes != null && persistentClassAttributes.Length > 0)
               {
                  // Only the first DBObjectTypeAttribute found is read.
                  var attribute = (DBObjectTypeAttribute) attributes[0];
                  // A row counts as found when its Oid matches, so a changed name updates the
                  // existing row rather than producing a new row with the same Oid.
                  var objectType = objectTypes.FirstOrDefault(objType => objType.Oid == attribute.ObjectType);
                  if (objectType == null)
                  {
                     objectType = new XPObjectType(unitOfWork);
                     objectType.Oid = attribute.ObjectType;
                     objectType.TypeName = type.FullName;
                     objectType.AssemblyName = type.Assembly.GetName().Name;
                     types.Add(objectType);
                     logger.Debug("add XPObjectType OID: '{0}', TypeName: {1}, AssemblyName: {2}", objectType.Oid, objectType.TypeName, objectType.AssemblyName);
                     recordsAdded++;
                  }
                  else
                  {
                     objectType.Oid = attribute.ObjectType;
                     objectType.TypeName = type.FullName;
                     objectType.AssemblyName = type.Assembly.GetName().Name;

                     // A found row is counted as updated, and returned, only when the unit of work
                     // marks it to be saved after these assignments.
                     if (unitOfWork.IsObjectToSave(objectType))
                     {
                        types.Add(objectType);
                        logger.Debug("update XPObjectType OID: '{0}', TypeName: {1}, AssemblyName: {2}", objectType.Oid, objectType.TypeName, objectType.AssemblyName);
                        recordsUpdated++;
                     }
                  }
               }
            }
         }

         return types;
      }
      #endregion
   }
}
