/*
 * Imports document files from disk into patients' document cabinets. Import first fills
 * patientDictionary with every patient's UOID and a normalized last-plus-first name. For each file
 * matching the pattern, GetPatientFromFile resolves one patient from the file name. The file is
 * then stored as a DocumentFile in that patient's Verordnungen folder, the unit of work is
 * committed, and the file is renamed with a .BAK suffix. ExecuteAsync runs Execute on a background
 * task, uses IsActive to block re-entry, and keeps any failure in Exception instead of throwing
 * it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using sytevel.Common.Core.Progress;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.OF;
using DevExpress.Xpo;
using NLog;

#endregion

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
	/// <summary>
	/// Import der Dokumente
	/// </summary>
	public class DBImportDocuments : IProgress
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Maps patient UOID to normalized name and is rebuilt by each Import; several UOIDs can
		/// share one name, which GetPatientFromFile has to resolve.
		/// </summary>
		private Dictionary<string, string> patientDictionary = new Dictionary<string, string>();

		private double toDo = 0;
		private double done = 0;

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

		public bool IsActive
		{
			get;
			private set;
		}

		public Exception Exception
		{
			get;
			private set;
		}

		/// <summary>
		/// AsyncImport
		/// </summary>
		public async void ExecuteAsync(IDataLayer dataLayer, string importPath)
		{
			// IsActive is set before the task starts, so a second call during a running import
			// returns at once; Execute's finally clears it again.
			if (this.IsActive == false)
			{
				this.IsActive = true;
				await Task.Run(() => this.Execute(dataLayer, importPath, false));
			}
		}

		public void Execute(IDataLayer dataLayer, string importPath, bool throwOnError = true)
		{
			try
			{
				this.done = 0;
				this.toDo = 1;

				logger.Info($"Import Documents ...");

				this.Import(dataLayer, importPath);

				logger.Info($"Import Documents finished successfully");
			}
			catch (Exception ex)
			{
				// With throwOnError the exception reaches the caller; otherwise it is kept in
				// Exception for polling.
				if (throwOnError)
				{
					throw (ex);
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

		/// <summary>
		/// Importiert die alten Dokumente
		/// </summary>
		private void Import(IDataLayer dataLayer, string importPath)
		{
			// importPath is split into a directory and a file pattern, e.g. C:\in\*.pdf gives
			// directory C:\in and pattern *.pdf, which is then searched in all subdirectories.
			string exportDirectory = Path.GetDirectoryName(importPath);
			string exportFiles = Path.GetFileName(importPath);

			ExceptionFactory.ThrowIfArgument(!Directory.Exists(exportDirectory), "Das Importverzeichnis '{0}' existiert nicht.", exportDirectory);
			ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(exportFiles, "importFiles", $"Es wurde keine Importdatei angegeben.");

			DirectoryInfo directoryInfo = new DirectoryInfo(exportDirectory);
			List<FileInfo> fileInfos = directoryInfo.GetFiles(exportFiles, SearchOption.AllDirectories).ToList();

			using (var uow = new UnitOfWork(dataLayer))
			{
				logger.Info("Patienten in Dictionary einlesen ...");
				this.patientDictionary.Clear();
				foreach (var xpb_Patient in new XPQuery<Patient>(uow))
				{
					// The name goes through the same Normalize call as the name taken from the
					// file, so both sides of the comparison in GetPatientFromFile are formed
					// alike.
					string patientName = $"{xpb_Patient.Lastname}{xpb_Patient.Firstname}".Normalize(StringComparison.OrdinalIgnoreCase);
					this.patientDictionary.Add(xpb_Patient.UOID, patientName);
				}
				logger.Info("Patienten in Dictionary einlesen erfolgreich abgeschlossen.");

				foreach (FileInfo fileInfo in fileInfos)
				{
					logger.Info("Datei: '{0}' ...", fileInfo.Name);

					string patientUOID = this.GetPatientFromFile(uow, fileInfo);
					// Files without a uniquely resolved patient, or whose patient has no cabinet,
					// are left untouched under their original name.
					if (string.IsNullOrEmpty(patientUOID) == false)
					{
						Patient xpb_Patient = uow.GetObjectByKey<Patient>(patientUOID);
						if (xpb_Patient != null && xpb_Patient.Cabinet != null)
						{
							// Reuses the first folder captioned Verordnungen, or creates it when
							// the cabinet has none.
							Folder xpb_Folder = xpb_Patient.Cabinet.Members.Where(f => f.Caption == "Verordnungen").Select(f => f).FirstOrDefault();
							if (xpb_Folder == null)
							{
								xpb_Folder = xpb_Patient.Cabinet.AddFolder("Verordnungen");
							}

							DocumentFile xpb_DocumentFile = xpb_Folder.AddDocument<DocumentFile>();
							xpb_DocumentFile.Caption = Path.GetFileNameWithoutExtension(fileInfo.Name);
							xpb_DocumentFile.CreateFromFile(fileInfo.FullName);

							// Committing per file keeps earlier imports saved if a later file
							// throws.
							uow.CommitChanges();

							// Renamed only after the commit succeeds, so a .BAK file marks stored
							// content; with a pattern such as *.pdf, it also stops matching on the
							// next run.
							fileInfo.MoveTo(fileInfo.FullName + ".BAK");

							logger.Info("Datei: '{0}' erfolgreich importiert.", fileInfo.Name);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the UOID of the single patient named in the file name, or an empty string. Each
		/// space-separated part starting with a digit is tried in turn, and the text before it is
		/// taken as the patient name. One dictionary match wins at once. With several matches, the
		/// part must parse as a date in the current culture. Exactly one candidate may then have a
		/// case created on that date, so for Name 03.02.2020 the part 03.02.2020 both ends the name
		/// and selects the case. Zero matches move on to the next part.
		/// </summary>
		private string GetPatientFromFile(UnitOfWork unitOfWork, FileInfo fileInfo)
		{
			string pUOID = string.Empty;

			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileInfo.Name);
			string[] fileNameParts = fileNameWithoutExtension.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			foreach (string filenamePart in fileNameParts)
			{
				// RemoveEmptyEntries guarantees each part has at least one character.
				bool isNumberic = filenamePart.Substring(0, 1).IsNumeric();
				if (isNumberic)
				{
					string patientName = fileNameWithoutExtension.SubstringBefore(filenamePart, StringComparison.OrdinalIgnoreCase).Normalize(StringComparison.OrdinalIgnoreCase).Trim();
					var patients = this.patientDictionary.Where(p => p.Value == patientName);
					if (patients.Count() == 1)
					{
						var patient = patients.FirstOrDefault();

						logger.Info("Datei: '{0}' - Patient: '{1} - {2}' eindeutig", fileNameWithoutExtension, patient.Key, patient.Value);

						pUOID = patient.Key;
						break;
					}
					else
					{
						// Holds the single candidate found with a matching case; a second hit
						// clears it and stops the candidate loop.
						string foundPUOID = string.Empty;
						foreach (var patient in patients)
						{
							string patientUOID = patient.Key;
							Patient xpb_Patient = unitOfWork.GetObjectByKey<Patient>(patientUOID);
							if (xpb_Patient != null)
							{
								var invoiceCaseDate = new DateTime();
								bool isDate = DateTime.TryParse(filenamePart, out invoiceCaseDate);

								if (isDate)
								{
									var invoiceCase = xpb_Patient.Cases.Where(ic => ic.CreationDate == invoiceCaseDate).FirstOrDefault();
									if (invoiceCase != null && string.IsNullOrEmpty(foundPUOID))
									{
										foundPUOID = patientUOID;
									}
									else if (invoiceCase != null && string.IsNullOrEmpty(foundPUOID) == false)
									{
										foundPUOID = string.Empty;

										logger.Info("Datei: '{0}' - Patient: '{1}' nicht eindeutig", fileNameWithoutExtension, patientName);
										break;
									}
								}
								else
								{
									// A part that is no date gives no result for this part, but
									// the outer loop still tries later numeric parts.
									foundPUOID = string.Empty;

									logger.Info("Datei: '{0}' - Patient: '{1}' nicht eindeutig - Kein gültiges Datum: '{2}'", fileNameWithoutExtension, patientName, filenamePart);
									break;
								}
							}
						}

						if (string.IsNullOrEmpty(foundPUOID) == false)
						{
							logger.Info("Datei: '{0}' - Patient: '{1} - {2}' eindeutig", fileNameWithoutExtension, foundPUOID, patientName);
							pUOID = foundPUOID;
							break;
						}
					}
				}
			}

			return pUOID;
		}
	}
}
