/*
 * Maps a scheduler service to the LPOS table and keeps rows that depend on it consistent. Changing
 * UserKey records the first earlier key in OnPropertyChanged. OnSaving then passes that key to
 * OnUserKeyChanged, which rewrites the matching key columns in eight tables inside one nested
 * transaction. Deleting a service first removes its ServiceScheduling and ServiceProgram rows,
 * matched by UOID, in a separate nested transaction. New objects get defaults for the inactive,
 * package and co-payment properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using sytevel.Common.Core;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Converters;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
	[Persistent("LPOS")]
	public class Service : SchedulerEntity
	{
		private string userKey;
		private string caption;
		private string place;
		private string patientCaption;
		private string providerCaption;
		private string uoid;
		private bool? isInactive;
		private string color;
		private bool? isNotPackage;
		private CoPaymentRequired coPaymentRequired;
		/// <summary>
		/// Holds the key the service had before its first UserKey change since the last save.
		/// OnSaving hands it to the rename and then clears it, so each save renames at most once.
		/// </summary>
		private string originalUserKey;

		public Service(Session session)
			: base(session)
		{
		}

		#region Persistent properties

		[Persistent("LEISTUNG"), Size(5)]
		public string UserKey
		{
			get { return userKey; }
			set { SetPropertyValue(nameof(UserKey), ref userKey, value); }
		}

		[Persistent("NAME"), Size(50)]
		public string Caption
		{
			get { return caption; }
			set { SetPropertyValue(nameof(Caption), ref caption, value); }
		}

		[Persistent("ORT"), Size(50)]
		public string Place
		{
			get { return place; }
			set { SetPropertyValue(nameof(Place), ref place, value); }
		}

		[Persistent("KURZTEXT"), Size(21)]
		public string PatientCaption
		{
			get { return patientCaption; }
			set { SetPropertyValue(nameof(PatientCaption), ref patientCaption, value); }
		}

		[Persistent("KURZBEH"), Size(50)]
		public string ProviderCaption
		{
			get { return providerCaption; }
			set { SetPropertyValue(nameof(ProviderCaption), ref providerCaption, value); }
		}

		[Persistent("UOID"), Size(12)]
		public string UOID
		{
			get { return uoid; }
			set { SetPropertyValue(nameof(UOID), ref uoid, value); }
		}

		[Persistent("INACTIVE")]
		public bool? IsInactive
		{
			get { return isInactive; }
			set { SetPropertyValue(nameof(IsInactive), ref isInactive, value); }
		}

		/// <summary>
		/// Kept as a string in code; ColorStringIntValueConverter converts it on the way to and
		/// from the COLOR column.
		/// </summary>
		[Persistent("COLOR"), ValueConverter(typeof(ColorStringIntValueConverter))]
		public string Color
		{
			get { return color; }
			set { SetPropertyValue(nameof(Color), ref color, value); }
		}

		[Persistent("NOKETTE")]
		public bool? IsNotPackage
		{
			get { return isNotPackage; }
			set { SetPropertyValue(nameof(IsNotPackage), ref isNotPackage, value); }
		}

		/// <summary>
		/// The enum is stored through EnumStringValueConverter in a column of size 4.
		/// </summary>
		[Persistent("SELBST_BET"),Size(4), ValueConverter(typeof(EnumStringValueConverter<CoPaymentRequired>))]
		public CoPaymentRequired CoPaymentRequired
		{
			get { return coPaymentRequired; }
			set { SetPropertyValue(nameof(CoPaymentRequired), ref coPaymentRequired, value); }
		}

		/// <summary>
		/// Appointments linked to this service through the XPO association, returned by
		/// GetCollection.
		/// </summary>
		[Association]
		public XPCollection<Appointment> Termine
		{
			get { return GetCollection<Appointment>(nameof(Termine)); }
		}

		#endregion Persistent properties

		#region Overrides

		/// <summary>
		/// The base implementation runs first. The first non-empty old value of UserKey is then
		/// remembered, and the key rename runs for it when the service is saved.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue)
		{
			base.OnPropertyChanged(propertyName, oldValue, newValue);

			switch (propertyName)
			{
				case nameof(UserKey):
					// Only the first old value is kept. After A1 -> B2 -> C3 with no save in
					// between, originalUserKey stays A1 and the rename goes from A1 to C3. If the
					// first change started from a null or empty key, as on a new object, the next
					// change captures its old value instead.
					if (string.IsNullOrEmpty(originalUserKey))
						originalUserKey = oldValue as string;
					break;

				default:
					break;
			}
		}

		protected override void OnSaving()
		{
			base.OnSaving();

			// Runs after base.OnSaving and clears the remembered key afterwards, so a later save
			// without a key change performs no rename. If the rename throws, the key is not
			// cleared and the exception leaves OnSaving.
			OnUserKeyChanged(originalUserKey);
			originalUserKey = null;
		}

		protected override void Default()
		{
			try
			{
				base.Default();

				// Set after base.Default, so these values replace any the base assigns to the same
				// properties.
				IsInactive = false;
				IsNotPackage = true;
				CoPaymentRequired = CoPaymentRequired.No;
			}
			catch (Exception)
			{
				throw;
			}
		}

		protected override void OnDeleting()
		{
			try
			{
				// Dependent rows are removed in a nested unit of work with its own transaction
				// before base.OnDeleting. Any failure rolls back and rethrows, so base.OnDeleting
				// is not reached. Only ServiceScheduling and ServiceProgram rows whose ServiceUOID
				// equals this UOID are deleted. ServiceExclusion and ServicePackage rows also
				// carry LPOSUOID, but this method does not touch them.
				using (NestedUnitOfWork uow = Session.BeginNestedUnitOfWork())
				{
					try
					{
						uow.BeginTransaction();

						IEnumerable<ServiceScheduling> schedulings = from lstgplan in new XPQuery<ServiceScheduling>(uow)
																  where lstgplan.ServiceUOID == UOID
																  select lstgplan;

						foreach (ServiceScheduling aScheduling in schedulings)
							aScheduling.Delete();

                        IEnumerable<ServiceProgram> programs = from lstgprog in new XPQuery<ServiceProgram>(uow)
                                                               where lstgprog.ServiceUOID == UOID
                                                               select lstgprog;

                        foreach (ServiceProgram aProgram in programs)
                            aProgram.Delete();

						uow.CommitTransaction();
					}
					catch (Exception)
					{
						uow.RollbackTransaction();
						throw;
					}
				}

				base.OnDeleting();
			}
			catch (Exception)
			{
				throw;
			}
		}

		#endregion Overrides

		#region Private methods

		private void OnUserKeyChanged(object oldValue)
		{
			try
			{
				// Nothing happens unless the old value is a non-empty string that differs from the
				// current UserKey when case is ignored. A change only in letter case, such as ab1
				// to AB1, updates no tables.
				if (oldValue != null)
				{
					if (oldValue.GetType() == typeof(string))
					{
						string oldUserKey = (string)oldValue;

						if (string.IsNullOrEmpty(oldUserKey) == false && string.Equals(oldUserKey, UserKey, StringComparison.OrdinalIgnoreCase) == false)
						{
							using (NestedUnitOfWork uow = Session.BeginNestedUnitOfWork())
							{
								try
								{
									uow.BeginTransaction();

									Logging.Write(string.Format("begin update userkey"), LoggingSeverity.Debug);

									// Each statement binds two parameters: the new key, passed as
									// UserKey.Left(5) to suit the size-5 key columns, and the old
									// key.
									string stmt = string.Format($"UPDATE \"TERMINE\" SET \"LEISTUNG\" = :NEW_KEY WHERE \"LEISTUNG\" = :OLD_KEY;");
									uow.ExecuteNonQuery(stmt, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { UserKey.Left(5), oldUserKey });

									stmt = string.Format($"UPDATE \"PLANUNG\" SET \"LEISTUNG\" = :NEW_KEY WHERE \"LEISTUNG\" = :OLD_KEY;");
									uow.ExecuteNonQuery(stmt, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { UserKey.Left(5), oldUserKey });

									stmt = string.Format($"UPDATE \"PLANPROG\" SET \"LEISTUNG\" = :NEW_KEY WHERE \"LEISTUNG\" = :OLD_KEY;");
									uow.ExecuteNonQuery(stmt, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { UserKey.Left(5), oldUserKey });

									stmt = string.Format($"UPDATE \"RPSTAPEL\" SET \"LEISTUNG\" = :NEW_KEY WHERE \"LEISTUNG\" = :OLD_KEY;");
									uow.ExecuteNonQuery(stmt, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { UserKey.Left(5), oldUserKey });

									stmt = string.Format($"UPDATE \"LSTGPLAN\" SET \"LEISTUNG\" = :NEW_KEY WHERE \"LEISTUNG\" = :OLD_KEY;");
									uow.ExecuteNonQuery(stmt, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { UserKey.Left(5), oldUserKey });

									stmt = string.Format($"UPDATE \"LSTGPROG\" SET \"LEISTUNG\" = :NEW_KEY WHERE \"LEISTUNG\" = :OLD_KEY;");
									uow.ExecuteNonQuery(stmt, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { UserKey.Left(5), oldUserKey });

									stmt = string.Format($"UPDATE \"LSTGAUSL\" SET \"LEISTUNG\" = :NEW_KEY WHERE \"LEISTUNG\" = :OLD_KEY;");
									uow.ExecuteNonQuery(stmt, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { UserKey.Left(5), oldUserKey });

	                                // KETTEN is updated twice, once for its LEISTUNG column and
	                                // once for KETTE. A package whose own key equals the old
	                                // service key is therefore renamed as well.
	                                stmt = string.Format($"UPDATE \"KETTEN\" SET \"LEISTUNG\" = :NEW_KEY WHERE \"LEISTUNG\" = :OLD_KEY;");
	                                uow.ExecuteNonQuery(stmt, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { UserKey.Left(5), oldUserKey });

	                                stmt = string.Format($"UPDATE \"KETTEN\" SET \"KETTE\" = :NEW_KEY WHERE \"KETTE\" = :OLD_KEY;");
	                                uow.ExecuteNonQuery(stmt, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { UserKey.Left(5), oldUserKey });

									// All nine updates commit together. Any failure rolls all of
									// them back and rethrows, and the exception then leaves
									// OnSaving.
									uow.CommitTransaction();
								}
								catch (Exception)
								{
									uow.RollbackTransaction();
									throw;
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

		#endregion Private methods
	}
}
