/*
 * Moves document content from files in the data directory's OLE folder into the database. Each
 * file name gives a four-character serial and a hexadecimal storage number. Convert looks for a
 * _Document, or else a DocumentPDFEntry, with that storage number, a UOID starting with the serial
 * and no storage object yet. It loads the file into that record, commits and deletes the file.
 * After all files, it sets AlterScript to BLOB on the database's VersionInfo and reloads it.
 * ConvertAsync runs Convert in the background and keeps any error in Exception.
 */
#region Using Directives

using DevExpress.Xpo;

using NLog;

using sytevel.Common.Core;
using sytevel.Common.Core.Progress;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.OF;
using sytevel.Core.bl.XPO.TZalravia.PF;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
	/// <summary>
	/// Konvertiert bestehende OLE Dokumente zu Blob
	/// </summary>
	public class DBOle2BlobConverter : IProgress
	{
		private double toDo = 0;
		private double done = 0;

		/// <summary>
		/// Progress
		/// </summary>
		public double Progress
		{
			get
			{
				double returnValue = 0;
				if (this.toDo > 0)
				{
					returnValue = (this.done / this.toDo) * 100;
				}
				return returnValue;
			}
		}

		/// <summary>
		/// IsActive
		/// </summary>
		public bool IsActive
		{
			get;
			private set;
		}

		/// <summary>
		/// Exception
		/// </summary>
		public Exception Exception
		{
			get;
			private set;
		}

		/// <summary>
		/// AsyncConvert
		/// </summary>
		public async void ConvertAsync()
		{
			if (this.IsActive == false)
			{
				this.IsActive = true;
				await Task.Run(() => this.Convert(false));
			}
		}

		/// <summary>
		/// Konvertiert die OLE Dateien zu Blob
		/// </summary>
		private void Convert(bool throwOnError = true)
		{
			try
			{
				Logging.Write($"Ole2Blob convert ...");

				TZalraviaDataLayer dl = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>();

				string oleDir = Path.Combine(dl.ConfigurationSettings.GetDataDirectory(), "OLE");
				if (Directory.Exists(oleDir) == false)
				{
					throw new DirectoryNotFoundException($"Das OLE Verzeichnis '{oleDir}' existiert nicht oder ist ungültig.");
				}

				DirectoryInfo directoryInfo = new DirectoryInfo(oleDir);
				List<FileInfo> oleFileInfos = directoryInfo.GetFiles("*.*", SearchOption.TopDirectoryOnly).ToList();

				this.done = 0;
				this.toDo = oleFileInfos.Count + 1;

				foreach (var oleFileInfo in oleFileInfos)
				{
					// A unit of work per file commits each conversion on its own, so earlier files
					// stay converted if a later one fails.
					using (UnitOfWork unitOfWork = new UnitOfWork())
					{
						// ABCD00FF.ole gives serial ABCD and id 00FF, which parses as hex 255; a
						// base name under four characters makes Substring throw and ends the whole
						// run.
						string serial = oleFileInfo.Name.Left(4);
						string id = Path.GetFileNameWithoutExtension(oleFileInfo.Name).Substring(4);

						int storageId = 0;
						bool conversion = Int32.TryParse(id, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out storageId);
						// Files whose remainder is not hex are skipped, counted in progress and
						// left on disk.
						if (conversion == true)
						{
							var xpb_Dokumente = from doc in new XPQuery<_Document>(unitOfWork)
												where doc.Storage == storageId && doc.UOID.Substring(0, 4) == serial && doc.StorageObject == null
												select doc;

							// Only files not ending in .OLE must also match the document's
							// extension, ignoring case, unless the document has none.
							if (String.Equals(oleFileInfo.Extension, ".OLE", StringComparison.OrdinalIgnoreCase) == false)
							{
								xpb_Dokumente = xpb_Dokumente.Where(doc => doc.Extension == null || doc.Extension.ToLower() == oleFileInfo.Extension.ToLower());
							}

							// Only the first match is filled; other records with the same key stay
							// unconverted.
							var document = xpb_Dokumente.FirstOrDefault();
							if (document != null)
							{
								document.CreateFromFile(oleFileInfo.FullName);
								unitOfWork.CommitChanges();
								// The file is deleted only after its commit succeeds, so a failed
								// commit leaves it for another run.
								File.Delete(oleFileInfo.FullName);

								Logging.Write($"File '{Path.GetFileName(oleFileInfo.Name)}' stored in {document.Storage}");
							}
							else
							{
								// Runs only when no _Document matched, and applies the same
								// serial, storage and extension rules to DocumentPDFEntry records.
								var xpb_Diagnostics = from doc in new XPQuery<DocumentPDFEntry>(unitOfWork)
													  where doc.Storage == storageId && doc.UOID.Substring(0, 4) == serial && doc.StorageObject == null
													  select doc;

								if (String.Equals(oleFileInfo.Extension, ".OLE", StringComparison.OrdinalIgnoreCase) == false)
								{
									xpb_Diagnostics = xpb_Diagnostics.Where(doc => doc.Extension == null || doc.Extension.ToLower() == oleFileInfo.Extension.ToLower());
								}

								var diagnostic = xpb_Diagnostics.FirstOrDefault();
								if (diagnostic != null)
								{
									diagnostic.CreateFromFile(oleFileInfo.FullName);
									unitOfWork.CommitChanges();
									File.Delete(oleFileInfo.FullName);

									Logging.Write($"File '{Path.GetFileName(oleFileInfo.Name)}' stored in {diagnostic.Storage}");
								}
							}
						}
					}

					this.done++;
				}

				// Uses the default data layer explicitly; the Reload afterwards brings the new
				// AlterScript into dl.VersionInfo.
				using (UnitOfWork unitOfWork = new UnitOfWork(dl))
				{
					var versionInfo = unitOfWork.GetObjectByKey<DB.VersionInfo>(dl.VersionInfo.Identity);
					versionInfo.AlterScript = "BLOB";
					unitOfWork.CommitChanges();
					this.done++;
				}
				dl.VersionInfo.Reload();

				Logging.Write($"Ole2Blob convert finished successfully.");
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);

				if (throwOnError)
				{
					throw ex;
				}
				else
				{
					this.Exception = ex;
				}
			}
			finally
			{
				this.IsActive = false;
			}
		}
	}
}
