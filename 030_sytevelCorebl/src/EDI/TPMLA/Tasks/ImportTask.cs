/*
 * Builds KTR302 tables for every billing code, Bundesland and compatible KV_Bezirk by passing each
 * localizer key to TPMLAInterface.CheckKtr302. ImportAll gives each non-None Abrechnungscode its
 * own KTR302\<code> directory next to the configured TPMLA data file and processes the per-code
 * lists in parallel. It then merges the per-code tables into the file at the configured path, runs
 * the index script on that file's directory and rechecks every key with CrossCheck. That order is
 * required because Merge reads the tables the parallel step wrote. Every catch block rethrows
 * unchanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Advantage.Data.Provider;
using sytevel.Common.Core;
using sytevel.Common.Extensions;
using sytevel.Config.Service.Edifact.TPMLA;
using sytevel.Core.bl.EDI.TPMLA.Model;
using sytevel.Core.bl.XPO.KTR302;
using sytevel.Core.bl.XPO.KTR302.Model;
using sytevel.Core.bl.XPO.KTR302.Model.Enumerations;
using sytevel.Service.Core.Xpo.Ads.Enumerations;


namespace sytevel.Core.bl.EDI.TPMLA.Tasks
{
	public class ImportTask
	{
		private void Import(List<Localizer> localizers)
		{
			// The counter advances only for non-null entries, but the total is the full Count. A
			// list of three with one null logs 1 / 3 and 2 / 3.
			int counter = 1;

			foreach (Localizer localizer in localizers)
			{
				if (localizer != null)
				{
					Import(localizer, counter++, localizers.Count);
				}
			}
		}

		/// <summary>
		/// Returns true whenever CheckKtr302 completes, because any exception is rethrown before
		/// result is read.
		/// </summary>
		private bool Import(Localizer localizer, int counter, int totalRecords)
		{
			bool result = false;

			try
			{
				Logging.Write($"import '{counter} / {totalRecords}', Lokalisierungsschlüssel: '{localizer.Value}', Bundesland: '{localizer.Bundesland.GetEnumCaption()}', KV-BezirK: '{localizer.KV_Bezirk.GetEnumCaption()}', Abrechnungscode: {localizer.Abrechnungscode.GetEnumCaption()} wird gestartet.", LoggingSeverity.Info);
				
				bool fileWasCreated = false;
				// CheckKtr302 reports through fileWasCreated whether it produced output for this
				// key, and that flag picks the "successful" or "not required" log line.
				TPMLAInterface.CheckKtr302(localizer.Value, localizer.DataFile, out fileWasCreated);

				if (fileWasCreated)
				{
					Logging.Write($"import '{counter} / {totalRecords}', Lokalisierungsschlüssel: '{localizer.Value}', Bundesland: '{localizer.Bundesland.GetEnumCaption()}', KV-BezirK: '{localizer.KV_Bezirk.GetEnumCaption()}', Abrechnungscode: {localizer.Abrechnungscode.GetEnumCaption()} war erfolgreich.", LoggingSeverity.Info);
				}
				else
				{
					Logging.Write($"import '{counter} / {totalRecords}', Lokalisierungsschlüssel: '{localizer.Value}', Bundesland: '{localizer.Bundesland.GetEnumCaption()}', KV-BezirK: '{localizer.KV_Bezirk.GetEnumCaption()}', Abrechnungscode: {localizer.Abrechnungscode.GetEnumCaption()} nicht erforderlich.", LoggingSeverity.Info);
				}

				result = true;
			}
			catch (Exception)
			{
				throw;
			}

			return result;
		}

		/// <summary>
		/// Fills an empty DataFile from Settings on the caller's own object, then runs it as a
		/// one-item list, so the log shows 1 / 1.
		/// </summary>
		public void Import(Localizer localizer)
		{
			try
			{
				Settings settings = new Settings();

				if(string.IsNullOrEmpty(localizer.DataFile))
				{
					localizer.DataFile = settings.TPMLADataFile;
				}

				List<Localizer> localizers = new List<Localizer>();
				localizers.Add(localizer);

				this.Import(localizers);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void ImportAll()
		{
			try
			{
				Settings settings = new Settings();
				string tpmlaDataFile = settings.TPMLADataFile;
				IEnumerable<Abrechnungscode> abrechnungscodes = Enum.GetValues(typeof(Abrechnungscode)).Cast<Abrechnungscode>();

				// The collection is filled completely and closed with CompleteAdding before
				// consumption starts, so GetConsumingEnumerable ends once it is drained instead of
				// blocking.
				BlockingCollection<List<Localizer>> taskList = new BlockingCollection<List<Localizer>>();
				List<DirectoryInfo> outputDirectories = new List<DirectoryInfo>();

				foreach (Abrechnungscode abrechnungscode in abrechnungscodes)
				{
					// None is a placeholder value and never gets an output directory or a task.
					if (abrechnungscode != Abrechnungscode.None)
					{
						// The directory sits beside the configured data file. With
						// D:\tpmla\data.dbf and a code whose enum value is X, the path is
						// D:\tpmla\KTR302\X.
						string outputPath = Path.Combine(Path.GetDirectoryName(tpmlaDataFile), "KTR302", abrechnungscode.GetEnumValue());

						// The directory must exist before CheckKtr302 writes KTR302.DBF into it.
						if (!Directory.Exists(outputPath))
						{
							Directory.CreateDirectory(outputPath);
						}

						DirectoryInfo outputDirectory = new DirectoryInfo(outputPath);

						if (!outputDirectories.Contains(outputDirectory))
						{
							outputDirectories.Add(outputDirectory);
						}

						// The format string has no placeholder, so every code's file is named
						// KTR302.DBF, and only the directory tells the codes apart.
						string outputFile = Path.Combine(outputPath, string.Format("KTR302.DBF", abrechnungscode.GetEnumValue()));
						// Each code yields one list, so each parallel worker owns one directory
						// and works through that code's localizers in sequence.
						var localizers = this.GetValidLocalizersForAbrechnungscode(abrechnungscode, outputFile);

						taskList.Add(localizers);
					}
				}

				taskList.CompleteAdding();

				int numProcs = Environment.ProcessorCount;

				Logging.Write($"Starte '{numProcs}' parallele Tasks für verschiedene Abrechnungscodes ...", LoggingSeverity.Info);

				// At most one list per processor runs at a time.
				ParallelOptions parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = numProcs };

				// Parallel.ForEach returns only after every list is processed, and worker
				// exceptions surface as an AggregateException.
				Parallel.ForEach(taskList.GetConsumingEnumerable(), parallelOptions,
					(taskInfo) =>
					{
						Import(taskInfo);
					});

				Logging.Write($"Alles Tasks beendet.", LoggingSeverity.Info);

				// Merge
				Merge();

				Logging.Write($"Merge beendet.", LoggingSeverity.Info);


				// The index script runs against the directory of the merged master table on a
				// local ADS server, so it must come after Merge.
				IKtr302Controller controller = new Ktr302Controller(Path.GetDirectoryName(tpmlaDataFile), AdsServerType.LOCAL);
				controller.RunIndexScript();

				Logging.Write($"Index Script ausgeführt.", LoggingSeverity.Info);


				// CrossCheck runs last, against the merged and indexed data.
				CrossCheck();

				Logging.Write($"Import beendet.", LoggingSeverity.Info);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Rebuilds the per-code directory list the same way ImportAll does, in enum order, and
		/// creates any missing directory, so Merge can run on its own.
		/// </summary>
		private List<DirectoryInfo> GetOutputDirectories()
		{
			List<DirectoryInfo> outputDirectories = new List<DirectoryInfo>();

			try
			{
				Settings settings = new Settings();
				string tpmlaDataFile = settings.TPMLADataFile;
				IEnumerable<Abrechnungscode> abrechnungscodes = Enum.GetValues(typeof(Abrechnungscode)).Cast<Abrechnungscode>();

				foreach (Abrechnungscode abrechnungscode in abrechnungscodes)
				{
					if (abrechnungscode != Abrechnungscode.None)
					{
						string outputPath = Path.Combine(Path.GetDirectoryName(tpmlaDataFile), "KTR302", abrechnungscode.GetEnumValue());

						if (!Directory.Exists(outputPath))
						{
							Directory.CreateDirectory(outputPath);
						}

						DirectoryInfo outputDirectory = new DirectoryInfo(outputPath);
						
						if (!outputDirectories.Contains(outputDirectory))
						{
							outputDirectories.Add(outputDirectory);
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}

			return outputDirectories;
		}

		/// <summary>
		/// The master is rebuilt: an earlier one is deleted, the first directory's table is copied
		/// whole as the master, and every later one is appended with INSERT ... SELECT.
		/// </summary>
		public void Merge()
		{
			try
			{
				Settings settings = new Settings();

				// Deleting the old master ensures the first directory's table becomes the new
				// master instead of being appended to stale data.
				if (File.Exists(settings.TPMLADataFile))
				{
					File.Delete(settings.TPMLADataFile);
				}

				foreach (DirectoryInfo outputDirectory in this.GetOutputDirectories())
				{
					// Only the first iteration finds no master. If that directory has no
					// KTR302.DBF, File.Copy throws and the merge stops.
					if (!File.Exists(settings.TPMLADataFile))
					{

						File.Copy(Path.Combine(outputDirectory.FullName, "KTR302.DBF"), settings.TPMLADataFile);

					}
					else
					{
						string sourceFile = Path.Combine(outputDirectory.FullName, "KTR302.DBF");
						// The source is staged as KTR302_<directory name>.DBF beside the master so
						// both tables sit in one ADS data source and can be named bare in SQL.
						string destinationFile = Path.Combine(Path.GetDirectoryName(settings.TPMLADataFile), string.Format("KTR302_{0}.DBF", outputDirectory.Name));

						if (File.Exists(sourceFile))
						{
							File.Copy(sourceFile, destinationFile, true);

							sourceFile = destinationFile;
							destinationFile = settings.TPMLADataFile;

							if (File.Exists(sourceFile) && File.Exists(destinationFile))
							{
								// The data source is the master's directory, and the tables are
								// opened as CDX tables.
								using (var myConnection = new AdsConnection(string.Format("data source={0}; ServerType=LOCAL; TrimTrailingSpaces=true; TableType=CDX",
									Path.GetDirectoryName(destinationFile))))
								{
									Logging.Write($"Kopiere alle Werte für den Abrechnungscode '{outputDirectory.Name}' ...");

									AdsCommand myCommand = myConnection.CreateCommand();
									// Long inserts raise progress messages, and the handler
									// extends the timeout on each one.
									myCommand.ProgressMessage += command_ProgressMessage;
									// For directory X this becomes INSERT INTO <master name>
									// SELECT * FROM KTR302_X, which appends every row of the
									// staged copy.
									myCommand.CommandText = string.Format("INSERT INTO {0} SELECT * FROM {1};", Path.GetFileNameWithoutExtension(destinationFile), Path.GetFileNameWithoutExtension(sourceFile));
									myConnection.Open();
									myCommand.ExecuteNonQuery();

									myConnection.Close();
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void CrossCheck()
		{
			try
			{
				Logging.Write($"Gegentest starten  ...", LoggingSeverity.Info);

				// These localizers carry no DataFile, and the overload below takes only the key.
				var localizers = GetAllValidLocalizers();

				int counter = 0;
				int totalRecords = localizers.Count;

				foreach (Localizer localizer in localizers)
				{
					bool fileWasCreated = false;

					// The counter is incremented before logging, so the first record logs as 1 /
					// total.
					counter++;

					TPMLAInterface.CheckKtr302(localizer.Value, out fileWasCreated);
					if (fileWasCreated)
					{
						// A created file here means the key was not yet covered after the merge
						// and was imported additionally.
						Logging.Write($"import '{counter} / {totalRecords}', Lokalisierungsschlüssel: '{localizer.Value}', Bundesland: '{localizer.Bundesland.GetEnumCaption()}', KV-BezirK: '{localizer.KV_Bezirk.GetEnumCaption()}', Abrechnungscode: {localizer.Abrechnungscode.GetEnumCaption()} wurde zusätzlich importiert.", LoggingSeverity.Info);
					}
					else
					{
						Logging.Write($"import '{counter} / {totalRecords}', Lokalisierungsschlüssel: '{localizer.Value}', Bundesland: '{localizer.Bundesland.GetEnumCaption()}', KV-BezirK: '{localizer.KV_Bezirk.GetEnumCaption()}', Abrechnungscode: {localizer.Abrechnungscode.GetEnumCaption()} vorhanden.", LoggingSeverity.Info);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Each progress message adds 5 seconds to the sending command's timeout, so an INSERT that
		/// keeps reporting progress does not time out. The exact type check ignores subclasses of
		/// AdsCommand.
		/// </summary>
		private void command_ProgressMessage(object sender, AdsInfoMessageEventArgs e)
		{
			if (sender.GetType() == typeof(AdsCommand))
			{
				AdsCommand cmd = sender as AdsCommand;

				cmd.CommandTimeout += 5;
			}
		}

		private void Import(string outputFile, Localizer localizer, int counter, int totalRecords)
		{
			try
			{
				Logging.Write($"starte import '{counter} / {totalRecords}', Lokalisierungsschlüssel: '{localizer.Value}', Bundesland: '{localizer.Bundesland.GetEnumCaption()}', KV-BezirK: '{localizer.KV_Bezirk.GetEnumCaption()}', Abrechnungscode: {localizer.Abrechnungscode.GetEnumCaption()} ...", LoggingSeverity.Info);
				bool fileWasCreated = false;
				TPMLAInterface.CheckKtr302(localizer.Value, outputFile, out fileWasCreated);

				if (fileWasCreated)
				{
					// The format string has no placeholders, so the localizer arguments are
					// ignored and the message is constant.
					Logging.Write(string.Format("Import war erfolgreich.", localizer.Value, localizer.Bundesland.GetEnumCaption(), localizer.KV_Bezirk.GetEnumCaption(), localizer.Abrechnungscode.GetEnumCaption()), LoggingSeverity.Info);
				}
				else
				{
					Logging.Write(string.Format("Import nicht erforderlich.", localizer.Value, localizer.Bundesland.GetEnumCaption(), localizer.KV_Bezirk.GetEnumCaption(), localizer.Abrechnungscode.GetEnumCaption()), LoggingSeverity.Info);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// For each valid Bundesland, only the KV_Bezirk values that are compatible with it are
		/// kept. A None billing code returns an empty list.
		/// </summary>
		private List<Localizer> GetValidLocalizersForAbrechnungscode(Abrechnungscode abrechnungscode, string outputFile = "")
		{
			List<Localizer> localizers = new List<Localizer>();

			try
			{
				Array kv_bezirke = Enum.GetValues(typeof(KV_Bezirk));
				Array bundeslaender = Enum.GetValues(typeof(Bundesland));

				if (abrechnungscode != Abrechnungscode.None)
				{
					foreach (Bundesland bundesland in bundeslaender)
					{
						if (bundesland != Bundesland.None)
						{
							foreach (KV_Bezirk kv_bezirk in kv_bezirke)
							{
								// Pairs rejected by IsBundeslandCompatible are dropped, so the
								// list size depends on that mapping rather than on the product of
								// both enums.
								if (kv_bezirk != KV_Bezirk.None && kv_bezirk.IsBundeslandCompatible(bundesland))
								{

									Localizer localizer = new Localizer
									{
										Bundesland = bundesland,
										KV_Bezirk = kv_bezirk,
										Abrechnungscode = abrechnungscode,
										DataFile = outputFile,
									};

									localizers.Add(localizer);
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}

			return localizers;
		}

		/// <summary>
		/// Produces the same pairs as GetValidLocalizersForAbrechnungscode for every non-None code,
		/// concatenated in code enum order. DataFile is left unset because CrossCheck passes only
		/// the key.
		/// </summary>
		private List<Localizer> GetAllValidLocalizers()
		{
			List<Localizer> localizers = new List<Localizer>();

			try
			{
				Array kv_bezirke = Enum.GetValues(typeof(KV_Bezirk));
				Array bundeslaender = Enum.GetValues(typeof(Bundesland));

				var abrechnungscodes = Enum.GetValues(typeof(Abrechnungscode));

				foreach (Abrechnungscode abrechnungscode in abrechnungscodes)
				{
					if (abrechnungscode != Abrechnungscode.None)
					{
						foreach (Bundesland bundesland in bundeslaender)
						{
							if (bundesland != Bundesland.None)
							{
								foreach (KV_Bezirk kv_bezirk in kv_bezirke)
								{
									if (kv_bezirk != KV_Bezirk.None && kv_bezirk.IsBundeslandCompatible(bundesland))
									{

										Localizer localizer = new Localizer
										{
											Bundesland = bundesland,
											KV_Bezirk = kv_bezirk,
											Abrechnungscode = abrechnungscode,
										};

										localizers.Add(localizer);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}

			return localizers;
		}
	}
}
