/*
 * Opens a stored document that may be wrapped in an OLE compound file. When the stored bytes begin
 * with the compound-file signature, Open writes them to a temporary file and walks every stream
 * with OpenMcdf. It stores the embedded payload it finds as the document's content, then hands off
 * to base.Open. Documents without the signature go straight to base.Open. VisitStreams and ReadAll
 * are the helpers the extraction relies on. Caption, Extension, StorageObject and LastModified are
 * inherited state that Open reads and rewrites.
 */
using System;

using DevExpress.Xpo;
	using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.PR;
using DevExpress.Data.Filtering;

using System.IO;
using OpenMcdf;
using sytevel.Common.Core;
using sytevel.Common.Extensions;

namespace sytevel.Core.bl.XPO.TZalravia.OF
{
	[MapInheritance(MapInheritanceType.OwnTable), DBObjectType(ClassID = "221")]
    public class DocumentOLE : _Document
	{
        /// <summary>
        /// Compared against the first eight stored bytes; only a match at offset 0 marks the
        /// document as a compound file.
        /// </summary>
        private const string OLECF_SIGNATURE = "d0cf11e0a1b11ae1";

        #region Constructors...

        public DocumentOLE(Session session) : base(session)
		{
		}

        #endregion

        #region Methods...

        public override void Open()
        {
            byte[] streamData;
            bool isPackageStream;
            bool isOle10NativeStream;
            bool isContentsStream;

            try
            {
                Logging.Write(string.Format("open document '{0}', documenttype: '{1}'", Caption, Extension), LoggingSeverity.Information);

                if (StorageObject == null)
                {
                    throw new InvalidOperationException(string.Format("Das angeforderte Dokument '{0}' existiert nicht.", Caption));
                }

                // The lock is taken before the bytes are inspected, and IsReadOnly is consulted
                // below only for compound files, so a plain document continues to base.Open either
                // way.
                LockDocument();
                
                // CopyBytes(0, 8) limits the search to the header; a null index and a non-zero
                // index both skip extraction.
                int? index = StorageObject.Data.CopyBytes(0, 8).IndexOfPattern(OLECF_SIGNATURE);

                if((index != null) && (index==0))
                {
                    Logging.Write(string.Format("open document '{0}', document is compound ole file", Caption), LoggingSeverity.Information);
                    if (IsReadOnly)
                    {
                        throw new InvalidOperationException(string.Format("Das Dokument '{0}' ist bereits auf einer anderen Arbeitsstation geöffnet.", Caption));
                    }

                    // The compound file is written to disk under UOID plus .OLE so OpenMcdf can
                    // open it by path; it is deleted afterwards only when the extracted content
                    // was saved, otherwise it stays on disk.
                    string filePath = StorageObject.SaveToFile(UOID + ".OLE", IsReadOnly, LastModified);
                    bool saveToPRBATCH = false;

                    using(RootStorage cf = RootStorage.OpenRead(filePath))
                    {
                        string destinationPath = Path.Combine(Path.GetDirectoryName(filePath), UOID + Extension);
                        streamData = null;
                        isPackageStream = false;
                        isContentsStream = false;
                        isOle10NativeStream = false;
                    
                        // Every stream in every nested storage is offered to this callback. When
                        // several streams match, the last one visited supplies streamData, while
                        // each flag stays set once its kind has been seen.
                        VisitStreams(cf, (name, stream) =>
                            {
                               if (name == "package_stream")
                               {
                                   streamData = ReadAll(stream);
                                   isPackageStream = true;
                                   Logging.Write(string.Format("open document '{0}', found 'package_stream'", Caption), LoggingSeverity.Information);
                               } 
                               else if (name == "\x001Ole10Native")
                               {
                                   streamData = ReadAll(stream);
                                   isOle10NativeStream = true;
                                   Logging.Write(string.Format("open document '{0}', found 'Ole10Native' Stream", Caption), LoggingSeverity.Information);
                               }
                               else if (name.ToUpper() == "CONTENTS")
                               {
                                   // Only this stream name is compared case-insensitively, so
                                   // Contents, CONTENTS and contents all match.
                                   streamData = ReadAll(stream);
                                   isContentsStream = true;
                                   Logging.Write(string.Format("open document '{0}', found 'Contents' Stream", Caption), LoggingSeverity.Information);
                               }
                            });

                            if (streamData == null)
                            {
                                throw new InvalidOperationException(string.Format("Das Dokument '{0}' kann nicht geöffnet werden. Es wurde kein gültiger Stream gefunden.", Caption));
                            }
                            
                            // Package and contents payloads are written unchanged; only the
                            // Ole10Native branch runs ExtractOle10Native on the bytes first.
                            if (isPackageStream | isContentsStream)
                            {
                                File.WriteAllBytes(destinationPath, streamData);
                            }
                            else if (isOle10NativeStream)
                            {
                                byte[] extractedData = streamData.ExtractOle10Native();
                                // Rebuilding from destinationPath's folder, base name and
                                // Extension normally yields destinationPath again, which is what
                                // File.Exists checks below.
                                File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(destinationPath), Path.GetFileNameWithoutExtension(destinationPath) + Extension), extractedData);
                            }

                            // A transaction is opened only if none is running, yet it is committed
                            // unconditionally below, so any work the caller had already begun in
                            // this session is committed with it.
                            if (File.Exists(destinationPath))
                            {
                                //save to PRBATCH
                                if (!Session.InTransaction)
                                    Session.BeginTransaction();

                                StorageObject.SaveToStorage(destinationPath);
                                // Dateierweiterung muss ggf. geaendert werden
                                this.Extension = Path.GetExtension(destinationPath);
                                // Extension is taken from the written file and LastModified from
                                // its last access time; the commit that follows persists both.
                                this.LastModified = File.GetLastAccessTime(destinationPath);

                                Session.CommitTransaction();

                                saveToPRBATCH = true;
                                Logging.Write(string.Format("open document '{0}', ole content saved to storage", Caption), LoggingSeverity.Information);
                            }
                    }

                    //delete the created .ole file
                    if(saveToPRBATCH)
                        File.Delete(filePath);
                    
                }
                
                base.Open();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Hands every stream of the compound file, in all storages, to visit.
        /// </summary>
        private static void VisitStreams(OpenMcdf.Storage storage, Action<string, CfbStream> visit)
        {
            // Recurses depth-first, so a stream inside a sub-storage is visited before any entries
            // that come after that storage in the enumeration.
            foreach (EntryInfo entry in storage.EnumerateEntries())
            {
                if (entry.Type == EntryType.Stream)
                {
                    // The stream is disposed as soon as visit returns, so the callback must copy
                    // out what it needs, as ReadAll does.
                    using (CfbStream stream = storage.OpenStream(entry.Name))
                        visit(entry.Name, stream);
                }
                else if (entry.Type == EntryType.Storage)
                {
                    VisitStreams(storage.OpenStorage(entry.Name), visit);
                }
            }
        }

        /// <summary>
        /// Copies from the current position to the end into a new array. An empty stream yields a
        /// zero-length array rather than null, which Open still treats as a found stream.
        /// </summary>
        private static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
        #endregion
    }
}
