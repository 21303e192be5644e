/*
 * Repairs stored document links in one pass. Invoice case images that have lost their parent
 * folder are reattached to a folder in the patient's cabinet. Parentless documents whose captions
 * start with "1302" are moved into an Import folder of a fixed agent institution and renamed.
 * Execute runs the invoice step and then the deduction step, each in its own UnitOfWork with its
 * own commits, and each step then deletes leftover parentless folders that hold no documents.
 * ExecuteAsync runs Execute on a worker thread and exposes failure through Exception instead of
 * throwing, while IsActive and Progress report state through IProgress.
 */
using DevExpress.Xpo;
using sytevel.Common.Core;
using sytevel.Common.Core.Progress;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.OF;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    public class DBUpdateInvalidImageLinks : IProgress
    {
        /// <summary>
        /// update invoice case image and deductions paths from previous corrupted version
        /// </summary>
        
        #region update db i/o

        private double toDo = 0;
        private double done = 0;
        public double Progress
        {
            get
            {
                double val = 0;
                if (toDo > 0)
                {
                    val = ((done / toDo) * 100);
                }
                return val;
            }
        }
        public bool IsActive { get; private set; } = false;

        public Exception Exception { get; private set; } = null;
        /// <summary>
        /// Starts only when no run is active, and IsActive is set before the task starts, so a
        /// second call made meanwhile returns at once. Execute is called with throwOnError false,
        /// so errors land in Exception, and Execute's finally block clears IsActive.
        /// </summary>
        public async void ExecuteAsync()
        {
            if (!IsActive)
            {
                IsActive = true;
                await System.Threading.Tasks.Task.Run(() =>
                {
                    Execute(false);
                });
            }

        }
        /// <summary>
        /// Runs the invoice case repair before the deduction repair, and if the first throws, the
        /// second is skipped. Errors are logged, then either rethrown or stored in Exception, and
        /// IsActive is cleared either way.
        /// </summary>
        public void Execute(bool throwOnError = true)
        {
            try
            {
                done = 0;
                toDo = 1;

                UpdateInvalidInvoiceCaseImageLinks();
                UpdateInvalidDeductionImageLinks();
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                if (throwOnError) { throw e; } else
                {
                    Exception = e;
                }
            }
            finally
            {
                IsActive = false;
            }
        }
        private void UpdateInvalidInvoiceCaseImageLinks()
        {
            try
            {
                Logging.Write(string.Format("Update Invalid InvoiceCase Image Links ..."), LoggingSeverity.Info);

                //UpdateInvoiceCases
                using (UnitOfWork uow = new UnitOfWork())
                {
                    // All three queries share this UnitOfWork, so folders created and images
                    // reparented here are saved together by the first commit.
                    XPQuery<_InvoiceCase> invoiceCases = new XPQuery<_InvoiceCase>(uow);
                    XPQuery<Folder> folders = new XPQuery<Folder>(uow);
                    XPQuery<_Document> documents = new XPQuery<_Document>(uow);

                    // Only images with no parent folder are treated as broken, and the same
                    // condition is checked again inside the loop.
                    foreach (_InvoiceCase ic in invoiceCases.Where(ic => (ic.Patient != null) && ic.Image != null && ic.Image.Parent == null))
                    {
                        if (ic.Patient != null && ic.Image != null && ic.Image.Parent == null)
                        {
                            Patient patient = ic.Patient;
                            _Document image = ic.Image;

                            //invalid links show an empty parent image

                            Logging.Write(string.Format("current InvoiceCase: '{0}', Image: '{1}'", ic.UserKey, image.Caption), LoggingSeverity.Debug);

                            // Reuses the first member of the patient's cabinet captioned
                            // "Verordnungen", or creates one under the cabinet. A created folder
                            // has a parent and is therefore not removed by the cleanup below.
                            Folder imagesFolder = patient.Cabinet.Members.Where(folder => folder.Caption == "Verordnungen").FirstOrDefault();
                            if (imagesFolder == null)
                            {
                                imagesFolder = new Folder(uow) { Caption = "Verordnungen", Parent = patient.Cabinet };
                                Logging.Write(string.Format("current InvoiceCase: '{0}', Image: '{1}', create new ImagesFolder '{2}'", ic.DisplayCaption, image.Caption, imagesFolder.UOID), LoggingSeverity.Debug);
                            }
                            image.Parent = imagesFolder;

                            Logging.Write(string.Format("current InvoiceCase: '{0}', Image: '{1}', set ImagesFolder to '{2}'", ic.DisplayCaption, image.Caption, imagesFolder.UOID), LoggingSeverity.Debug);
                        }
                    }
                    // Saves the reparented images and any new folders before the cleanup starts.
                    uow.CommitChanges();

                    //delete unused prescription folders
                    foreach (Folder emptyFolder in folders.Where(folder => folder.Caption == "Verordnungen" && folder.Parent == null))
                    {
                        // A parentless folder with this caption is deleted only when no document
                        // has it as parent.
                        if (documents.Where(doc => doc.Parent == emptyFolder).Count() == 0)
                        {
                            emptyFolder.Delete();
                            Logging.Write(string.Format("deleted invalid ImagesFolder: '{0}'", emptyFolder.UOID), LoggingSeverity.Debug);
                        }
                    }
                    // Saves the folder deletions in a commit separate from the repairs above.
                    uow.CommitChanges();
                }
                Logging.Write(string.Format("Update Invalid InvoiceCase Image Links finished successfully."), LoggingSeverity.Info);
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void UpdateInvalidDeductionImageLinks()
        {
            try
            {
                Logging.Write(string.Format("Update Invalid Deduction Image Links ..."), LoggingSeverity.Info);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    //find the institution agent YOUCASH%
                    XPQuery<ReadOnlyInstitution> institutions = new XPQuery<ReadOnlyInstitution>(uow);
                    XPQuery<Folder> folders = new XPQuery<Folder>(uow);
                    XPQuery<DocumentFile> documents = new XPQuery<DocumentFile>(uow);

                    // The first institution with this exact UserKey is the agent whose cabinet
                    // receives the documents. A missing agent or cabinet stops the whole step with
                    // InvalidOperationException before anything is changed.
                    ReadOnlyInstitution agent = institutions.Where(roi => roi.UserKey == "YOUCASH%").FirstOrDefault();
                    if (agent == null)
                    {
                        throw new InvalidOperationException(string.Format($"Der Agenteneintrag 'YOUCASH%' wurde nicht gefunden."));
                    }

                    if (agent.Cabinet == null)
                    {
                        throw new InvalidOperationException(string.Format($"Die Ablagemappe für den Agent 'YOUCASH%' wurde nicht gefunden."));
                    }

                    //find all deductions (identified by DocumentName %1302%, Root Folder == null)
                    IQueryable<DocumentFile> deductions = documents.Where(doc => doc.Parent == null && doc.Caption.StartsWith("1302"));
                    // Reuses the first member of the cabinet captioned "Import", or creates it
                    // under the cabinet.
                    Folder emptyFolder = agent.Cabinet.Members.Where(folder => folder.Caption == "Import").FirstOrDefault();
                    if (emptyFolder == null)
                    {
                        emptyFolder = new Folder(uow) { Caption = "Import", Parent = agent.Cabinet };
                        Logging.Write(string.Format("create new ImportFolder '{0}'", emptyFolder.UOID), LoggingSeverity.Debug);
                    }

                    //modify the document metadata from 13018110-218
                    foreach (DocumentFile deduction in deductions)
                    {
                        if (deduction.Parent == null && deduction.Caption.StartsWith("1302"))
                        {
                            // The receipt number comes from the caption: "13021234-218" splits
                            // into "13021234" and "218", and the 8-character first part is used;
                            // "1302-12345678" has a 4-character first part, so the second part
                            // "12345678" is used. A caption without '-' whose length is not 8
                            // yields only one part, so bits[1] throws and the step ends before its
                            // commit.
                            string[] bits = deduction.Caption.Split('-');
                            string receiptNumber;
                            if (bits[0].Length == 8) { receiptNumber = bits[0]; } else { _ = bits[0]; receiptNumber = bits[1]; }

                            // Moves the document under the Import folder and replaces its caption
                            // with a fixed text, so the receipt number is kept only in UserKey.
                            deduction.Parent = emptyFolder;
                            deduction.Caption = "Korrekturmitteilung";
                            deduction.UserKey = receiptNumber;

                            Logging.Write(string.Format("current Document: '{0}', set ImportFolder to '{1}'", deduction.UserKey, emptyFolder.UOID), LoggingSeverity.Debug);
                        }
                    }
                    // Saves the moved documents before the folder cleanup.
                    uow.CommitChanges();

                    //delete unused korrektur folders
                    foreach (Folder emptyFolder2 in folders.Where(folder => folder.Caption == "Korrekturmitteilung" && folder.Parent == null))
                    {
                        // Counts only DocumentFile children, and a parentless
                        // "Korrekturmitteilung" folder with none is deleted.
                        if (documents.Where(doc => doc.Parent == emptyFolder2).Count() == 0)
                        {
                            emptyFolder2.Delete();
                            Logging.Write(string.Format("deleted invalid DeductionsFolder: '{0}'", emptyFolder2.UOID), LoggingSeverity.Debug);
                        }
                    }
                    // Commits the folder deletions.
                    uow.CommitChanges();
                }
                Logging.Write(string.Format("Update Invalid Deduction Image Links finished successfully."), LoggingSeverity.Info);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion update db i/o
    }
}
