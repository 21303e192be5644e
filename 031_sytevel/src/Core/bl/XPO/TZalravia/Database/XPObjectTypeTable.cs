using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using NLog;
using sytevel.Common.Core;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Service.Core.Xpo.Ads;

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    public static class XPObjectTypeTable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public const string LEGACY_ASSEMBLY_NAME = "sytevel.Core.bl.XPO.TZalravia";
        private const string VERIFY_OBJECTTYPE_TABLE_CMD = "SELECT COUNT(*) AS COUNTER FROM [_XPObjectType] WHERE Identity IS NULL OR Identity ='' OR OID IS NULL;";
        private const string CLEANUP_TABLE_CMD = "DELETE FROM [_XPObjectType] WHERE Identity IS NULL OR Identity = '' OR OID IS NULL;";
        private const string UPDATE_OBJECTTYPE_CMD = "UPDATE [{0}] SET OBJECTTYPE = {1} WHERE _UOID = '{2}' AND (OBJECTTYPE <> {1} OR OBJECTTYPE IS NULL);";  // tablename, objecttype, object UOID

        public static void VerifyObjectTypeTable(IAccountInfo accountInfo, bool clearOnDispose = false)
        {
            // Cleared so nothing in this check falls back on a previously set default data layer.
            XpoDefault.DataLayer = null;

            using (var dataLayer = TZalraviaConnectionHelper.GetTZalraviaSimpleDataLayer(accountInfo, "EAAAAMbtDOUF68qIoQJeYviuYOEcPI3teMPBYSjNdWe8dVCj0", AutoCreateOption.SchemaAlreadyExists))
            {
                using (var uow = new UnitOfWork(dataLayer))
                {
                    dataLayer.ClearOnDispose = clearOnDispose;

                    _logger.Debug("XPObjectType Table verify ...");

                    // check existance of _XPObjectType Table
                    bool objectTypeTableExists = dataLayer.HasTable("_XPObjectType", StringComparison.OrdinalIgnoreCase);

                    // Without the table no type can be registered, so the check stops with an
                    // error shown to the user instead of creating the table.
                    if (!objectTypeTableExists)
                    {
                        throw new InvalidOperationException($"Die Tabelle '{"_XPObjectType"}' existiert nicht. Bitte wenden Sie sich an Ihren Systembetreuer.");
                    }

                    _logger.Debug("CleanUp XPObjectType Table ...");

                    // Rows with no Identity or no OID are removed before types are matched, so the
                    // query below never has to handle them.
                    var result = uow.ExecuteQuery(VERIFY_OBJECTTYPE_TABLE_CMD);
                    // The count comes back as one row with one value; the cleanup delete runs only
                    // when that value is above zero.
                    if (result.ResultSet[0].Rows.Count() > 0 && (int)result.ResultSet[0].Rows[0].Values[0] > 0)
                    {
                        Logging.Write($"clean up XPObjectType Table", LoggingSeverity.Info);
                        uow.ExecuteNonQuery(CLEANUP_TABLE_CMD);
                    }

                    _logger.Debug("CleanUp XPObjectType Table finished");

                    int recordCount = 0;
                    int recordsUpdated = 0;
                    int recordsAdded = 0;
                    var objectTypes = GetXPObjectTypes(uow, out recordsUpdated, out recordsAdded);

                    // With nothing added or changed, nothing is committed and no table is stamped.
                    if (objectTypes.Count > 0)
                    {
                        // Commit before the UPDATE statements so the new or changed _XPObjectType
                        // rows exist when the tables are stamped with their OID.
                        uow.CommitChanges();

                        // Stamping rows with their type OID runs only when the data dictionary
                        // compares as younger than 7.28; otherwise the type records are committed
                        // but no table rows are touched.
                        if (dataLayer.CompareDDVersion(7, 28, CompareType.GreaterThan))
                        {
                            foreach (var dbObjectType in objectTypes)
                            {
                                // Placeholders are table name, object type OID and class ID; for
                                // TableName "X", OID 12 and ClassID "AB12CD34" this updates rows
                                // of X whose _UOID is 'AB12CD34' and whose OBJECTTYPE is not
                                // already 12 or is null.
                                var update_command = string.Format(UPDATE_OBJECTTYPE_CMD, dbObjectType.TableName, dbObjectType.OID, dbObjectType.TypeClassID);
                                recordCount = uow.ExecuteNonQuery(update_command);

                                if (recordCount > 0)
                                {
                                    _logger.Debug("updated ObjectType to '{0} 'in Table '{1}' for '{2}' Objects of Type '{3}' with ClassID '{4}'", dbObjectType.OID, dbObjectType.TableName, recordCount, dbObjectType.TypeName, dbObjectType.TypeClassID);
                                }
                            }
                        }
                    }

                    _logger.Debug("XPObjectType Table verified.");
                }
            }
        }

        /// <summary>Retrieves the XPO object types.</summary>
        /// <param name="unitOfWork">The unit of work used to query and create the object types.</param>
        /// <param name="recordsUpdated">number of updated records</param>
        /// <param name="recordsAdded">number of added records</param>
        private static List<DBObjectType> GetXPObjectTypes(UnitOfWork unitOfWork, out int recordsUpdated, out int recordsAdded)
        {
            List<DBObjectType> objectTypes = new List<DBObjectType>();

            recordsUpdated = 0;
            recordsAdded = 0;

            var allXpoObjTypes = new XPQuery<DBObjectType>(unitOfWork);

            var assembly = typeof(sytevel.Core.bl.XPO.TZalravia.DB.DBEntity).Assembly;
            var types = assembly.GetTypes();

            for (int x = 0; x < types.Length; x++)
            {
                Type type = types[x];
                var objectTypeAttribute = type.GetCustomAttribute<DBObjectTypeAttribute>(false);
                // Only concrete types with their own DBObjectTypeAttribute count; DBObjectType is
                // skipped because it is the type table itself.
                if (objectTypeAttribute != null && !type.IsAbstract && type != typeof(DBObjectType))
                {
                    // Inherited Persistent attributes are accepted here, unlike the object type
                    // attribute above; MapTo gives the table to stamp.
                    var persistantAttribute = type.GetCustomAttribute<PersistentAttribute>(true);
                    if (persistantAttribute != null)
                    {
                        // An existing record must match both class ID and full type name; a
                        // renamed type gets a new record instead of reusing the old one.
                        var objType = allXpoObjTypes.Where(existing => existing.TypeClassID == objectTypeAttribute.ClassID &&
                                                                       existing.TypeName == type.FullName).FirstOrDefault();
                        if (objType == null)
                        {
                            objType = new DBObjectType(unitOfWork);
                            objType.TypeClassID = objectTypeAttribute.ClassID;
                            objType.OID = objectTypeAttribute.ObjectType;
                            objType.TypeName = type.FullName;
                            objType.AssemblyName = type.Assembly.GetName().Name;
                            // Overwrites the name set just above; every record carries the legacy
                            // assembly name whatever assembly the type is loaded from.
                            objType.AssemblyName = LEGACY_ASSEMBLY_NAME; // downward comp.
                            objType.TableName = persistantAttribute.MapTo;

                            objectTypes.Add(objType);

                            _logger.Debug("add XPObjectType ClassID: '{0}', TypeName: {1}, AssemblyName: {2}, OID: {3}", objType.TypeClassID, objType.TypeName, objType.AssemblyName, objType.OID);
                            recordsAdded++;
                        }
                        else
                        {
                            objType.OID = objectTypeAttribute.ObjectType;
                            objType.TypeName = type.FullName;
                            objType.AssemblyName = LEGACY_ASSEMBLY_NAME; // downward comp.

                            // Changes made above only count as an update when XPO marks the object
                            // dirty; unchanged records stay out of the result list.
                            if (unitOfWork.IsObjectToSave(objType))
                            {
                                // TableName is not persisted, so it is set only on records that
                                // will be returned for stamping.
                                objType.TableName = persistantAttribute.MapTo;

                                objectTypes.Add(objType);

                                _logger.Debug("update XPObjectType ClassID: '{0}', TypeName: {1}, AssemblyName: {2}, OID: {3}", objType.TypeClassID, objType.TypeName, objType.AssemblyName, objType.OID);
                                recordsUpdated++;
                            }
                        }
                    }
                }
            }

            return objectTypes;
        }
    }
}
