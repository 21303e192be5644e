#region Using Directives

using DevExpress.Xpo;

using Microsoft.VisualBasic.FileIO;

using sytevel.Common.Core;
using sytevel.Common.Core.Progress;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.PF;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

#endregion

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
	/// <summary>
	/// Import KTL 2015
	/// </summary>
	public class DBImportKTL2015 : IProgress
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
		/// AsyncImport
		/// </summary>
		public async void ExecuteAsync()
		{
			if (this.IsActive == false)
			{
				this.IsActive = true;
				await Task.Run(() => this.Execute(false));
			}
		}

		/// <summary>
		/// Calling this directly does not set IsActive, though the finally block still clears it.
		/// </summary>
		public void Execute(bool throwOnError = true)
		{
			try
			{
				Logging.Write($"Import KTL 2015 ...", LoggingSeverity.Debug);

				this.done = 0;
				this.toDo = 1;

				this.Import();

				Logging.Write($"Import KTL 2015 finished successfully.", LoggingSeverity.Debug);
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

		/// <summary>
		/// Importiert die KTL-Daten in die Datenbank
		/// </summary>
		private void Import()
		{
			TextFieldParser textFieldParser = null;
			try
			{
				TZalraviaDataLayer dataLayer = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>();

				// For a data directory D:\data, this gives D:\data\STD\KTL2015, holding
				// KTL2015.csv.
				string importDir = Path.Combine(dataLayer.ConfigurationSettings.GetDataDirectory(), "STD", "KTL2015");
				if (Directory.Exists(importDir) == false)
				{
					throw new DirectoryNotFoundException($"Das Importverzeichnis '{importDir}' existiert nicht.");
				}

				string importFile = Path.Combine(importDir, "KTL2015.csv");
				if (File.Exists(importFile) == false)
				{
					throw new FileNotFoundException($"Die Importdatei '{importFile}' existiert nicht.");
				}

				string[] content = File.ReadAllLines(importFile);

				this.toDo = content.Length;

				using (UnitOfWork unitOfWork = new UnitOfWork())
				{
					XPQuery<ClassificationKTL2015> xpb_ClassificationKTLs = new XPQuery<ClassificationKTL2015>(unitOfWork);
					this.GetTimeCodes();

					using (StreamReader sr = new StreamReader(importFile, Encoding.Default))
					{
						textFieldParser = new TextFieldParser(sr);
						textFieldParser.Delimiters = new[] { ";" };
						// Quotes get no special meaning, so a quoted field keeps its quote marks
						// and a semicolon inside it splits the field.
						textFieldParser.HasFieldsEnclosedInQuotes = false;

						string[] parts = null;
						while (textFieldParser.EndOfData == false)
						{
							try
							{
								parts = textFieldParser.ReadFields();

								// Rows with fewer than two fields are skipped; fields after the
								// second are ignored.
								if (parts != null && parts.Length >= 2)
								{
									string ktlCode = parts[0];
									string ktlCaption = parts[1];

									if (string.IsNullOrEmpty(ktlCode) == false)
									{
										string ktlCodeUserKey = $"{ktlCode}";
										// Looks up a record by the code each row; a hit is updated
										// in place, so rerunning the file updates records instead
										// of adding them again.
										ClassificationKTL2015 xpb_ClassificationKTL = xpb_ClassificationKTLs.Where(ktl => ktl.UserKey == ktlCodeUserKey).FirstOrDefault();
										if (xpb_ClassificationKTL == null)
										{
											xpb_ClassificationKTL = new ClassificationKTL2015(unitOfWork);
											Logging.Write($"add KTLCode '{ktlCodeUserKey}'");
										}
										else
										{
											Logging.Write($"update KTLCode '{ktlCodeUserKey}'");
										}

										// Caption and body both take the second field's text,
										// overwriting any earlier values.
										xpb_ClassificationKTL.UserKey = ktlCodeUserKey;
										xpb_ClassificationKTL.Caption = $"{ktlCaption}";
										xpb_ClassificationKTL.Body = $"{ktlCaption}";

										this.done++;
									}
								}
							}
							catch (Exception exception)
							{
								// The error is logged here and rethrown, which ends the import
								// before the commit.
								Logging.WriteException(exception);
								throw;
							}
						}
					}

					unitOfWork.CommitChanges();
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// The parser is closed even after a failure; the StreamReader beneath it is
				// disposed by its using block.
				if (textFieldParser != null)
				{
					textFieldParser.Close();
				}
			}
		}

		/// <summary>
		/// Builds a fixed table that maps letter codes to duration captions.
		/// </summary>
		private List<TimeCode> GetTimeCodes()
		{
			return new List<TimeCode>()
			{
				new TimeCode(){ Value = "A", Caption = "5 Minuten" },
				new TimeCode(){ Value = "B", Caption = "10 Minuten" },
				new TimeCode(){ Value = "C", Caption = "15 Minuten" },
				new TimeCode(){ Value = "D", Caption = "20 Minuten" },
				new TimeCode(){ Value = "E", Caption = "25 Minuten" },
				new TimeCode(){ Value = "F", Caption = "30 Minuten" },
				new TimeCode(){ Value = "G", Caption = "35 Minuten" },
				new TimeCode(){ Value = "H", Caption = "40 Minuten" },
				new TimeCode(){ Value = "I", Caption = "45 Minuten" },
				new TimeCode(){ Value = "K", Caption = "50 Minuten" },
				new TimeCode(){ Value = "L", Caption = "60 Minuten" },
				new TimeCode(){ Value = "M", Caption = "75 Minuten" },
				new TimeCode(){ Value = "N", Caption = "90 Minuten" },
				new TimeCode(){ Value = "P", Caption = "100 Minuten" },
				new TimeCode(){ Value = "Q", Caption = "120 Minuten" },
				new TimeCode(){ Value = "R", Caption = "150 Minuten" },
				new TimeCode(){ Value = "S", Caption = "180 Minuten" },
				new TimeCode(){ Value = "T", Caption = "240 Minuten" },
				new TimeCode(){ Value = "U", Caption = "300 Minuten" },
				new TimeCode(){ Value = "W", Caption = ">= 360 Minuten" },
				new TimeCode(){ Value = "Z", Caption = "individuelle Dauer" }
			};
		}
	}

	/// <summary>
	/// Value and caption pair used by the GetTimeCodes table.
	/// </summary>
	internal sealed class TimeCode
	{
		public string Value { get; set; }

		public string Caption { get; set; }
	}
}
