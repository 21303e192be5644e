using NLog;
using sytevel.Common.Core;
using sytevel.Common.Core.CloudService;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.KTR302.Database;
using sytevel.Core.bl.EDI.TPMLA.Model;
using sytevel.Core.bl.EDI.TPMLA.Tasks;
using sytevel.Core.bl.XPO.KTR302;
using sytevel.Core.bl.XPO.KTR302.Model;
using sytevel.Core.bl.XPO.KTR302.Model.Enumerations;
using sytevel.Service.Core;
using CloudService = sytevel.Service.Core.CloudService;
using sytevel.Service.Core.Xpo.Ads;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Extensions;
using sytevel.Core.bl.EDI.TPMLA;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.RS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    /// <summary>
    /// Daten einer Kostenträgerdatei in den TZalravia-Kassenstamm einspielen.
    /// </summary>
    public class ImportInsuranceStructure
    {
        #region props

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Together with serverType, passed unchanged to KTR302ConnectionHelper and
        /// Ktr302Controller whenever a method needs the KTR302 database; the constructor itself
        /// opens no connection.
        /// </summary>
        private string datasource;

        private AdsServerType serverType;

        /// <summary>
        /// Denominator of Progress. ImportPass2 resets it to the number of existing
        /// ImportedInsurance records and then raises it per source entry and per created record;
        /// the read-only phase keeps adding to it without a reset.
        /// </summary>
        private double toDo = 0;

        private double done = 0;

        public ImportInsuranceStructure(string datasource, AdsServerType serverType)
        {
            this.datasource = datasource;
            this.serverType = serverType;
        }

        /// <summary>
        /// Name der zu importierenden Kostenträgerdatei
        /// </summary>
        public string KTR302FileName { get; set; }

        public double Progress
        {
            get
            {
                double result = 0;
                if(toDo > 0)
                {
                    result = (this.done / this.toDo) * 100;
                }
                return result;
            }
        }

        /// <summary>
        /// gibt die Importieroperation an Pass 2 gerade aus
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Set only when ImportPass2 fails with throwOnError false, as in ImportPass2Async. Nothing
        /// in this class clears it, so an error from an earlier run stays visible after a later
        /// successful one.
        /// </summary>
        public Exception Exception { get; private set; }

        #endregion

        /// <summary>
        /// Returns true when no Insurance in the default database carries an ImportDate at or after
        /// the newest import date found in the KTR302 tables, which means the latest file data has
        /// not been transferred yet.
        /// </summary>
        public bool IsImportNecessary()
        {
            bool result = false;

            // Opens two units of work: uow reads the KTR302 database through the helper and uow2
            // reads the default TZalravia data layer.
            using(AdsDataLayer dataLayer = KTR302ConnectionHelper.GetKTR302DataLayer(this.datasource, this.serverType, AutoCreateOption.SchemaAlreadyExists))
            using(UnitOfWork uow = new UnitOfWork(dataLayer))
            using (var uow2 = new Common.Core.Xpo.XPUnitOfWork(CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>()))
            {
                var ktr302Uow = new XPQuery<KtrEntry>(uow);

                var lastImport = ktr302Uow.Max(ktrentry => ktrentry.ImportDate.Value);
                var lastReadOnlyImport = new XPQuery<KtrReadOnlyEntry>(uow).Max(ktrentry => ktrentry.ImportDate.Value);
                // Uses the later of the two table maxima. Example: regular entries imported on day
                // 10 and read-only entries on day 15 give day 15, so an insurance stamped on day
                // 10 no longer counts as current.
                if (lastReadOnlyImport > lastImport)
                {
                    lastImport = lastReadOnlyImport;
                }

                // Pass 2 writes the same KTR302 maximum into ImportDate, which is why an exact or
                // later date means the transfer already took place.
                if (new XPQuery<Insurance>(uow2).Where(insurance => insurance.ImportDate >= lastImport).Count() == 0)
                {
                    result = true;
                }

                logger.Debug("IsKTRImportNecessary lastImport: {0} result: {1}", lastImport, result);
            }

            return result;
        }

        /// <summary>
        /// führt den ersten Import (KTR-Datei auf Struktur prüfen und in die KTREDI Tabelle kopieren)
        /// </summary>
        public void ImportPass1(string bundesland, string kvbezirk, string abrechnungscode)
        {
            try
            {
                // In the SFTLOCAL environment the whole pass is skipped. PrepareImportPass3 works
                // the other way round and runs only there.
                if (CloudService.CurrentEnvironment.EnvironmentType == sytevel.Common.Core.CloudService.Enumerations.EnvironmentType.SFTLOCAL)
                {
                    return;
                }

                logger.Debug("ImportPass1 ... bundesland: {0}, kvbezirk: {1}, abrechnungscode: {2}", bundesland, kvbezirk, abrechnungscode);

                // Each code is parsed as an integer and cast to its enumeration. Convert.ToInt32
                // throws a FormatException for non-numeric text before any check below runs.
                var bundeslandValue = (Bundesland)Convert.ToInt32(bundesland);
                var kvbezirkValue = (KV_Bezirk)Convert.ToInt32(kvbezirk);
                var abrechnungscodeValue = (Abrechnungscode)Convert.ToInt32(abrechnungscode);

                // Round-trip check: the cast value's code must equal the trimmed input. A number
                // with no defined member, or one written in a form other than the enumeration's
                // code, is rejected with an ArgumentException, and so is None.
                if (bundeslandValue == Bundesland.None || bundeslandValue.GetEnumValue() != bundesland.Trim())
                {
                    throw new ArgumentException(string.Format("Der Wert '{0}' entspricht keinem gültigen Bundesland", bundesland));
                }

                if (kvbezirkValue == KV_Bezirk.None || kvbezirkValue.GetEnumValue() != kvbezirk.Trim())
                {
                    throw new ArgumentException(string.Format("Der Wert '{0}' entspricht keinem gültigen KV-Bezirk", kvbezirk));
                }

                if (abrechnungscodeValue == Abrechnungscode.None || abrechnungscodeValue.GetEnumValue() != abrechnungscode.Trim())
                {
                    throw new ArgumentException(string.Format("Der Wert '{0}' entspricht keinem gültigen Abrechnungscode", abrechnungscode));
                }

                Logging.Write(string.Format("ImportPass1 create localizer bundesland: {0}, kvbezirk: {1}, abrechnungscode: {2}", bundesland, kvbezirk, abrechnungscode), LoggingSeverity.Fatal);

                // The localizer bundles the three validated codes with the data file. Its Value is
                // only logged here and is then handed to ImportTask.
                Localizer localizer = new Localizer();
                localizer.Abrechnungscode = abrechnungscodeValue;
                localizer.Bundesland = bundeslandValue;
                localizer.KV_Bezirk = kvbezirkValue;
                // KTR302FileName must be set before this call, because it becomes the data file
                // that TPMLA works on.
                localizer.DataFile = this.KTR302FileName;

                logger.Debug("ImportPass1 localizer created: {0}", localizer.Value);

                IConfigurationSettings config = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().ConfigurationSettings;

                string appDataDirectory = config.GetDatabaseDirectory();
                string mlaDataDirectory = config.GetMLADataDirectory();
                // The TPMLA executable is expected under the Bin32 directory in a TPMLA subfolder.
                string path = Path.Combine(config.GetBin32Directory(), "TPMLA", "TPMLA.EXE");

                logger.Debug("ImportPass1 init TPMLA Interface executable: {0}, datafile: {1}, ktrediDirectory: {2}, mlaDataDirectory: {3}", path, localizer.DataFile, Path.Combine(appDataDirectory, "KTREDI"), mlaDataDirectory);

                // Init runs before ImportTask.Import, so the task starts with the executable, the
                // data file, the KTREDI folder under the database directory and the MLA data
                // directory already set.
                TPMLAInterface.Init(path, localizer.DataFile, Path.Combine(appDataDirectory, "KTREDI"), mlaDataDirectory);

                Logging.Write(string.Format("ImportPass1 start importTask for : {0}", localizer.Value), LoggingSeverity.Fatal);

                new ImportTask().Import(localizer);

                // Once the task has finished, the index script is run on the KTR302 database
                // through a controller that is built with the same connection parameters.
                new Ktr302Controller(this.datasource, this.serverType).RunIndexScript();
            }
            catch (Exception)
            {                
                throw;
            }
        }

        /// <summary>
        /// führt den zweiten Import (KTREDI in die Kassenstammdatei übertragen) als ASYNC Methode
        /// </summary>
        public async void ImportPass2Async()
        {
            // A call made while a run is active returns without doing anything. IsActive is set
            // here, before the background task starts, and is reset in ImportPass2's finally
            // block.
            if (!IsActive)
            {
                IsActive = true;
                await Task.Run(() =>
                {
                    // Passing false makes errors be logged and kept in the Exception property
                    // instead of being rethrown inside the background task.
                    this.ImportPass2(false);
                });
            }
        }

        /// <summary>
        /// führt den zweiten Import (KTREDI in die Kassenstammdatei übertragen)
        /// </summary>
        public void ImportPass2(bool throwOnError = true)
        {
            try
            {
                using (AdsDataLayer dataLayer = KTR302ConnectionHelper.GetKTR302DataLayer(this.datasource, this.serverType, AutoCreateOption.SchemaAlreadyExists))
                {
                    using (UnitOfWork sourceUnitOfWork = new UnitOfWork(dataLayer))
                    {
                        XPQuery<KtrEntry> ktrEntries = new XPQuery<KtrEntry>(sourceUnitOfWork);

                        // The first row is the reference. Its Bundesland, KV_Bezirk and
                        // Abrechnungscode choose which region's rows are transferred, and an empty
                        // table stops the pass with an InvalidOperationException.
                        var ktrEntry = ktrEntries.Take(1).FirstOrDefault();

                        if (ktrEntry == null)
                        {
                            throw new InvalidOperationException(string.Format("Es wurde kein Kostenträger in der Kostenträgertabelle gefunden.", ""));
                        }

                        // This maximum is stamped on every record the pass touches.
                        // IsImportNecessary later compares against the same value.
                        DateTime lastImport = ktrEntries.Max(ktrentry => ktrentry.ImportDate.Value);

                        logger.Debug("ImportPass2 lastImport: {0}", lastImport);

                        using (UnitOfWork internalUnitOfWork = new Common.Core.Xpo.XPUnitOfWork(CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>()))
                        {
                            // A deferred query. The foreach below and each Where in the closing
                            // loop run it again against the KTR302 database.
                            var ktrEntriesForCheckboxes = ktrEntries.Where(ktrentry => ktrentry.Bundesland == ktrEntry.Bundesland && ktrentry.KV_Bezirk == ktrEntry.KV_Bezirk && ktrentry.Abrechnungscode == ktrEntry.Abrechnungscode && ktrentry.IsKTR == true);
                            
                            XPQuery<InsuranceOrganisation> insuranceOrganisations = new XPQuery<InsuranceOrganisation>(internalUnitOfWork);
                            XPQuery<ImportedInsurance> existingInsurances = new XPQuery<ImportedInsurance>(internalUnitOfWork);
                            XPQuery<Insurance> allinsurances = new XPQuery<Insurance>(internalUnitOfWork);
                            XPQuery<Group> priceGroups = new XPQuery<Group>(internalUnitOfWork);
                            
                            InsuranceOrganisation currentInsuranceOrganisation = null;

                            // Progress counting starts again here, but the read-only phase
                            // afterwards continues from the values this phase leaves behind.
                            done = 0;
                            toDo = existingInsurances.Count();

                            // Holds the UOIDs of organisations whose source file, version and
                            // release have been written in this run, so each organisation takes
                            // them only from the first entry that belongs to it.
                            List<string> updatedKVs = new List<string>();

                            foreach (KtrEntry entry in ktrEntriesForCheckboxes)
                            {
                                if (entry.IsKTR)
                                {
                                    // The organisation is looked up again only when
                                    // IK_Organisation differs from the previous entry's. Rows
                                    // grouped by organisation therefore cost one query per group.
                                    if (currentInsuranceOrganisation == null || currentInsuranceOrganisation.InstitutionNo != entry.IK_Organisation)
                                    {
                                        currentInsuranceOrganisation = insuranceOrganisations.Where(orga => orga.InstitutionNo == entry.IK_Organisation).FirstOrDefault();

                                        ExceptionFactory.ThrowIf(currentInsuranceOrganisation == null, "Kassenverband '{0}' ist nicht im System hinterlegt.", entry.IK_Organisation);
                                    }

                                    if (currentInsuranceOrganisation != null && !updatedKVs.Contains(currentInsuranceOrganisation.UOID))
                                    {
                                        currentInsuranceOrganisation.SourceFile = entry.Datei;
                                        currentInsuranceOrganisation.SourceVersion = entry.LfdNr;
                                        // The release is stored as text in dd.MM.yyyy form, so
                                        // Datum must hold a value.
                                        currentInsuranceOrganisation.SourceRelease = entry.Datum.Value.ToString("dd.MM.yyyy");
                                        updatedKVs.Add(currentInsuranceOrganisation.UOID);
                                    }

                                    // Only active imported insurances are matched by IK. An
                                    // inactive record is never reused, and a new one is created in
                                    // its place.
                                    var existingInsurance = existingInsurances.Where(imported => imported.InstitutionNo == entry.IK && imported.IsInactive == false).FirstOrDefault();

                                    if (existingInsurance == null)
                                    {
                                        existingInsurance = new ImportedInsurance(internalUnitOfWork);
                                        logger.Debug("ImportPass2 create new Insurance: {0} ({1})", entry.Name1, entry.IK);
                                        toDo++;
                                    }

                                    // In this pass both UserKey and InstitutionNo take the IK. The
                                    // read-only phase uses Kurzbezeichnung as UserKey instead.
                                    existingInsurance.UserKey = entry.IK;
                                    existingInsurance.InstitutionNo = entry.IK;
                                    existingInsurance.Name1 = entry.Name1;
                                    existingInsurance.Name2 = entry.Name2;
                                    existingInsurance.Street = entry.Strasse;
                                    existingInsurance.Zip = entry.PLZ;
                                    existingInsurance.City = entry.Ort;
                                    existingInsurance.Telephone = entry.Telefon;
                                    existingInsurance.Telefax = entry.Telefax;
                                    existingInsurance.Organisation = currentInsuranceOrganisation;
                                    existingInsurance.ValidFrom = entry.GueltigVon;
                                    existingInsurance.ValidThrough = entry.GueltigBis;
                                    existingInsurance.PriceGroup = currentInsuranceOrganisation.PriceGroup; 
                                    existingInsurance.ImportDate = lastImport;
                                }

                                done++;
                                toDo++;
                            }

                            // The updates are committed before the second loop walks through the
                            // imported records.
                            internalUnitOfWork.CommitChanges();

                            // Walks every ImportedInsurance, not only those of the current region.
                            // Example: a record with an IK that no current region entry lists gets
                            // ValidThrough set to now and is kept rather than deleted.
                            foreach (ImportedInsurance importedInsurance in new XPQuery<ImportedInsurance>(internalUnitOfWork))
                            {
                                KtrEntry entry = ktrEntriesForCheckboxes.Where(ktrentry => ktrentry.IK == importedInsurance.InstitutionNo).FirstOrDefault();

                                if (entry == null || !entry.IsKTR)
                                {
                                    importedInsurance.ValidThrough = DateTime.Now;
                                    importedInsurance.ImportDate = lastImport;
                                }

                                done++;
                            }

                            internalUnitOfWork.CommitChanges();
                        }

                        // The read-only phase reuses the source unit of work and runs inside the
                        // same try, so its errors are logged, rethrown or stored in the same way.
                        ImportReadOnlyEntries(sourceUnitOfWork);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                // The error is always logged first. throwOnError only decides whether it is then
                // rethrown or kept in Exception.
                if (throwOnError)
                {
                    throw;
                }
                else
                {
                    Exception = ex;
                }
            }
            finally
            {
                // Runs on success and on failure, so a later ImportPass2Async call can start
                // again.
                IsActive = false;

                logger.Debug("ImportPass2 finished");
            }
        }

        /// <summary>
        /// Read-only version of pass 2. It uses KtrReadOnlyEntry rows of the first row's region to
        /// maintain Insurance records flagged IsReadOnly, and deactivates read-only records the
        /// file no longer lists.
        /// </summary>
        private void ImportReadOnlyEntries(UnitOfWork sourceUnitOfWork)
        {
            XPQuery<KtrReadOnlyEntry> ktrReadOnlyEntries = new XPQuery<KtrReadOnlyEntry>(sourceUnitOfWork);

            var ktrEntry = ktrReadOnlyEntries.Take(1).FirstOrDefault();

            ExceptionFactory.ThrowIf(ktrEntry == null, "Es wurde kein Kostenträger in der Kostenträgertabelle gefunden.", "");

            DateTime lastImport = ktrReadOnlyEntries.Max(ktrentry => ktrentry.ImportDate.Value);

            logger.Debug("ImportReadOnlyEntries lastImport: {0}", lastImport);

            using (UnitOfWork internalUnitOfWork = new Common.Core.Xpo.XPUnitOfWork(CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>()))
            {
                var ktrEntriesForCheckboxes = ktrReadOnlyEntries.Where(ktrentry => ktrentry.Bundesland == ktrEntry.Bundesland && ktrentry.KV_Bezirk == ktrEntry.KV_Bezirk && ktrentry.Abrechnungscode == ktrEntry.Abrechnungscode && ktrentry.IsKTR == true);

                XPQuery<InsuranceOrganisation> insuranceOrganisations = new XPQuery<InsuranceOrganisation>(internalUnitOfWork);
                XPQuery<ImportedInsurance> existingInsurances = new XPQuery<ImportedInsurance>(internalUnitOfWork);
                XPQuery<Insurance> allinsurances = new XPQuery<Insurance>(internalUnitOfWork);
                XPQuery<Group> priceGroups = new XPQuery<Group>(internalUnitOfWork);

                foreach (KtrReadOnlyEntry entry in ktrEntriesForCheckboxes)
                {
                    // Unlike pass 2, the organisation is reset for each entry. An entry with an
                    // empty IK_Organisation is processed with no organisation.
                    InsuranceOrganisation currentInsuranceOrganisation = null;

                    if (entry.IsKTR)
                    {
                        if (!string.IsNullOrEmpty(entry.IK_Organisation))
                        {
                            currentInsuranceOrganisation = insuranceOrganisations.Where(orga => orga.InstitutionNo == entry.IK_Organisation).FirstOrDefault();

                            ExceptionFactory.ThrowIf(currentInsuranceOrganisation == null, "Kassenverband '{0}' ist nicht im System hinterlegt.", entry.IK_Organisation);
                        }

                        // Only entries flagged IsReadOnlyInsurance create or update records. Other
                        // rows still count toward progress.
                        if (entry.IsReadOnlyInsurance)
                        {
                            var result = Queryable.Where(allinsurances, i => i.InstitutionNo == entry.IK && i.IsInactive == false)
                            .OrderByWeight((Insurance i) => { return i; }, x =>
                            {
                                if (x.IsInstanceOf(typeof(ImportedInsurance)))
                                {
                                    return 2;
                                }
                                else if (x.IsInstanceOf(typeof(Insurance)))
                                {
                                    if (x.IsReadOnly == true)
                                    {
                                        return 1;
                                    }
                                }
                                return 0;
                            });

                            // The price group comes from the organisation when it has one.
                            // Otherwise a group whose UserKey equals the entry's PriceGroup is
                            // used, and if there is none, such a group is created.
                            Group priceGroup = null;
                            if (currentInsuranceOrganisation != null)
                            {
                                priceGroup = currentInsuranceOrganisation.PriceGroup;
                            }

                            if (priceGroup == null)
                            {
                                priceGroup = priceGroups.Where(pg => pg.UserKey == entry.PriceGroup).FirstOrDefault<Group>();

                                if (priceGroup == null)
                                {
                                    // The new group is created and committed in a separate unit of
                                    // work.
                                    using (Common.Core.Xpo.XPUnitOfWork internalPriceGroupUnitOfWork = new Common.Core.Xpo.XPUnitOfWork(CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>()))
                                    {
                                        priceGroup = new Group(internalPriceGroupUnitOfWork);
                                        priceGroup.UserKey = entry.PriceGroup;

                                        internalPriceGroupUnitOfWork.CommitChanges();
                                    }

                                    // It is then read again through the query bound to
                                    // internalUnitOfWork. The insurance is therefore assigned an
                                    // object of its own session, not the object from the separate
                                    // unit of work.
                                    priceGroup = priceGroups.Where(pg => pg.UserKey == entry.PriceGroup).FirstOrDefault<Group>();
                                    ExceptionFactory.ThrowIf(priceGroup == null, "Die Preisgruppe '{0}' existiert nicht.", entry.PriceGroup);
                                }
                            }

                            Insurance readOnlyInsurance = result.FirstOrDefault();

                            if (!entry.IsInactive)
                            {
                                // A new read-only record is created when no match exists or when
                                // the best match is not read-only. An imported or manually kept
                                // insurance with the same IK is thus left unchanged.
                                if (readOnlyInsurance == null || readOnlyInsurance.IsReadOnly == false)
                                {
                                    readOnlyInsurance = new Insurance(internalUnitOfWork);
                                    readOnlyInsurance.IsReadOnly = true;
                                    logger.Debug("ImportReadOnlyEntries create new ReadOnly Insurance: {0} ({1})", entry.Name1, entry.IK);
                                    toDo++;
                                }
                            }

                            // For an inactive entry with no existing record, readOnlyInsurance
                            // stays null and nothing is written. An existing read-only record is
                            // updated and marked inactive.
                            if (readOnlyInsurance != null && readOnlyInsurance.IsReadOnly == true)
                            {
                                // The entry's own IsInactive flag is passed on, so an inactive
                                // file entry marks an existing read-only record inactive instead
                                // of leaving it untouched.
                                UpdateReadOnlyInsurance(readOnlyInsurance, entry, priceGroup, lastImport, entry.IsInactive);
                            }

                            // Problem: es kann im gleichen Import mehre KVen mit der gleichen IK geben wie hier z.B bei IK 510100502.
                            // Ist diese IK noch von einem Import gültig, dann müssen alle anderen deaktiviert werden.
                            if (result.Count() > 1)
                            {
                                // Every other active read-only match with the same institution number
                                // is overwritten with this entry and set inactive. After this pass
                                // only one active read-only record per number should remain.
                                foreach (Insurance duplicateInsurance in result)
                                {
                                    // The match chosen above is skipped, and so are records that
                                    // are not read-only.
                                    if (!duplicateInsurance.Equals(readOnlyInsurance) && duplicateInsurance.IsReadOnly == true)
                                    {
                                        UpdateReadOnlyInsurance(duplicateInsurance, entry, priceGroup, lastImport, true);
                                        logger.Debug("ImportReadOnlyEntries Insurance: '{0}' set to inactive", duplicateInsurance.DisplayCaption);
                                    }
                                }
                            }                            
                        }
                    }

                    done++;
                    toDo++;
                }

                // Committed before the closing loop, so records created or updated by this phase
                // are already stored when it runs.
                internalUnitOfWork.CommitChanges();

                // Walks every read-only insurance in the database. Any read-only insurance whose
                // IK no current region entry lists is set inactive, while its other data stays as
                // it was.
                foreach (Insurance readOnlyInsurance in allinsurances.Where(i => i.IsReadOnly == true))
                {
                    var entry = ktrEntriesForCheckboxes.Where(ktrentry => ktrentry.IK == readOnlyInsurance.InstitutionNo).FirstOrDefault();

                    if (entry == null || !entry.IsKTR)
                    {
                        readOnlyInsurance.IsInactive = true;
                        logger.Debug("ImportReadOnlyEntries updated Insurance: {0} set to inactive",readOnlyInsurance.DisplayCaption);
                    }

                    done++;
                }

                internalUnitOfWork.CommitChanges();
            }
        }

        /// <summary>
        /// Copies the address, contact and billing data of a read-only file entry onto an Insurance
        /// and stamps it with lastImport. The isInactive argument lets callers deactivate a record
        /// while they still refresh its data.
        /// </summary>
        private void UpdateReadOnlyInsurance(Insurance insurance, KtrReadOnlyEntry ktrEntry, Group priceGroup, DateTime lastImport, bool isInactive)
        {
            insurance.UserKey = ktrEntry.Kurzbezeichnung;
            insurance.InstitutionNo = ktrEntry.IK;
            insurance.Name1 = ktrEntry.Name1;
            insurance.Name2 = ktrEntry.Name2;
            insurance.Street = ktrEntry.Strasse;
            insurance.Zip = ktrEntry.PLZ;
            insurance.City = ktrEntry.Ort;
            insurance.Telephone = ktrEntry.Telefon;
            insurance.Telefax = ktrEntry.Telefax;
            insurance.PriceGroup = priceGroup;
            insurance.ImportDate = lastImport;
            insurance.CoPaymentRequired = ktrEntry.IsCoPaymentRequired;
            // Both enumerations use the same codes ("05", "10", ...).
            insurance.DocumentType = insurance.DocumentType.GetEnumFromValue(ktrEntry.DocumentType.GetEnumValue(), insurance.DocumentType);
            insurance.IsInactive = isInactive;

            logger.Debug("ImportReadOnlyEntries updated Insurance: {0} ({1})", ktrEntry.Name1, ktrEntry.IK);
        }

        /// <summary>
        /// Runs only in the SFTLOCAL environment, where ImportPass1 returns early. It copies the
        /// prepared *.OS and *.OXML files from the templates' KTR302 folder into a KTREDI folder
        /// under the data directory.
        /// </summary>
        public void PrepareImportPass3()
        {
            try
            {
                if (CloudService.CurrentEnvironment.EnvironmentType != sytevel.Common.Core.CloudService.Enumerations.EnvironmentType.SFTLOCAL)
                {
                    return;
                }

                IConfigurationSettings config = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().ConfigurationSettings;

                // A missing source folder stops the method with a DirectoryNotFoundException
                // before any file is copied.
                string ktrediDirectory = Path.Combine(config.GetTemplateDirectory(), "KTR302");

                if (!Directory.Exists(ktrediDirectory))
                {
                    throw new DirectoryNotFoundException(string.Format("Das Importverzeichnis '{0}' existiert nicht.", ktrediDirectory));
                }

                DirectoryInfo sourceDirectory = new DirectoryInfo(ktrediDirectory);

                // This target uses GetDataDirectory, whereas ImportPass1 passes a KTREDI folder
                // under GetDatabaseDirectory to TPMLA. It is not created here, so FileInfo.CopyTo
                // fails if it does not exist.
                string path = Path.Combine(config.GetDataDirectory(), "KTREDI");
                foreach (FileInfo f in sourceDirectory.GetFiles("*.OS", SearchOption.TopDirectoryOnly))
                {
                    // Only files directly in the source folder are copied, and overwrite is true,
                    // so files of the same name in the target are replaced.
                    f.CopyTo(Path.Combine(path, f.Name), true);
                }

                foreach (FileInfo f in sourceDirectory.GetFiles("*.OXML", SearchOption.TopDirectoryOnly))
                {
                    f.CopyTo(Path.Combine(path, f.Name), true);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
