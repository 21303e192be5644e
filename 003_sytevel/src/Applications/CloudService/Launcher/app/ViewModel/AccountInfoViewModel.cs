/*
 * Checks at startup that the current user has a usable client certificate for the cloud service,
 * and requests, installs or renews one through the certificate service when needed.
 * VerifyCertificates is the entry point: it reads the current-user personal store and either
 * starts the request flow in RequestCertficate or the renewal flow in RenewCertificate. Both flows
 * record a pending server request by writing its identity to a requestInfo XML file in the
 * application data folder, so a later run can look up that request's status and install the issued
 * certificate. The splash screen and message box services come from the parent IAppLauncher, so
 * the parent view model must be set before VerifyCertificates is called.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpo;
using sytevel.Client.Core.CloudService.Model;
using sytevel.Client.Core.ui.Launcher;
using sytevel.Client.Core.ui.MessageBox;
using sytevel.Client.Core.ui.Services;
using sytevel.Client.Core.ui.ViewModel;
using sytevel.Client.Core.Xpo.Service;
using sytevel.Common.Core;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Security;
using sytevel.Common.Extensions;
using sytevel.Management.CloudService.Tools.CertService.bl.Client;
using sytevel.Management.CloudService.Tools.CertService.bl.Common.Model;
using sytevel.Management.CloudService.Tools.CertService.bl.Common.Model.Enumerations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows;

namespace sytevel.Applications.CloudService.Launcher.app.ViewModel
{
	/// <summary>
	/// The attribute together with ViewModelSource.Create in the factory below makes DevExpress
	/// build a runtime proxy type; instances are meant to come from Create rather than from the
	/// public constructor.
	/// </summary>
	[POCOViewModel]
	public class AccountInfoViewModel : UIDataViewModel<AccountInfo>
	{
		#region Properties

		/// <summary>
		/// Number of failed logins against the certificate service. It is raised on each
		/// authentication error and passed to the login dialog; no shown code resets it.
		/// </summary>
		private int retries = 0;

		#endregion

		public static AccountInfoViewModel Create()
		{
			return ViewModelSource.Create(() => new AccountInfoViewModel());
		}

		public AccountInfoViewModel() : base()
		{
		}

		#region Properties

		#region Services

		/// <summary>
		/// Assigned only in OnParentViewModelChanged, so it stays null until a parent IAppLauncher
		/// has been attached.
		/// </summary>
		protected ISplashScreenService SplashScreenService { get; private set; }
		protected IUIMessageBoxService MessageBoxService { get; private set; }

		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Returns true when a valid certificate exists (after any renewal prompts) or when legacy
		/// mode lets the app continue without one. Returns false when a request was submitted, is
		/// pending or was denied outside legacy mode, or when any exception was caught and shown to
		/// the user.
		/// </summary>
		public bool VerifyCertificates(bool isLegacyMode)
		{
			bool returnValue = false;

			try
			{
				var settings = new Config.Client.Core.CloudService.Settings();

				#region check directory

				// The folder is created up front because the request info files are written into
				// it later.
				string applicationDataDirectory = Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
					"Nordwerk Systeme AG", "Cloud-Service Client");

				if (!Directory.Exists(applicationDataDirectory))
					Directory.CreateDirectory(applicationDataDirectory);

				#endregion

				#region check certificates

				// All certificates from the configured issuer are kept in this list, and the
				// renewal checks below still use the full list; only the choice of the login
				// certificate is narrowed to the register's common name.
				var certificates = CertificateHelper.GetCertificatesByIssuer(
					settings.CertficateIssuerDistinguishedName,
					System.Security.Cryptography.X509Certificates.StoreName.My,
					System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);

				var certificatesFiltered = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection();
				foreach (var certificate in certificates)
				{
					// A certificate counts for this account only when its common name equals
					// Data.Register.
					if (certificate.GetCommonName() == Data.Register)
						certificatesFiltered.Add(certificate);
				}

				System.Security.Cryptography.X509Certificates.X509Certificate2 validCertificate = null;
				if (certificatesFiltered.Count > 1)
				{
					// With several matching certificates the Windows selection dialog asks the
					// user to pick one. Closing it without a choice returns an empty collection,
					// and the exception thrown next is caught at the end of this method, which
					// then returns false.
					certificatesFiltered = System.Security.Cryptography.X509Certificates.X509Certificate2UI.SelectFromCollection(
						certificatesFiltered, "Zertifikatsauswahl",
						"Bitte wählen Sie das Zertifikat aus das für die Anmeldung am Nordwerk Cloud-Service verwendet wird.",
						System.Security.Cryptography.X509Certificates.X509SelectionFlag.SingleSelection);

					if (certificatesFiltered.Count == 0)
						throw new ArgumentNullException(string.Format("Sie müssen ein Zertifikat auswählen."));

					validCertificate = certificatesFiltered[0];
				}
				else if (certificatesFiltered.Count == 1)
				{
					validCertificate = certificatesFiltered[0];
				}

				// A missing certificate or one that fails the IsValid check leads to the request
				// path. Otherwise the renewal path runs.
				if (validCertificate == null || !validCertificate.IsValid())
				{
					#region Request Certificate

					// hide splashscreen
					if (SplashScreenService.IsSplashScreenActive)
						SplashScreenService.HideSplashScreen();

					string requestInfoFile = Path.Combine(applicationDataDirectory, "requestInfo.xml");
					// A per-register file takes precedence over the shared requestInfo.xml when
					// both exist. If neither exists, the per-register path is passed on below as
					// the place to store a new request.
					string requestInfoFilePerUser = Path.Combine(applicationDataDirectory, "requestInfo_" + Data.Register + ".xml");

					string neededRequestInfoFile = null;
					if (File.Exists(requestInfoFilePerUser))
						neededRequestInfoFile = requestInfoFilePerUser;
					else if (File.Exists(requestInfoFile))
						neededRequestInfoFile = requestInfoFile;

					// In legacy mode the app continues without a certificate. It returns true when
					// a request is already on file or when the user declines to request one now.
					if (isLegacyMode)
					{
						// certificate request exists
						if (neededRequestInfoFile != null)
							return true;

						if (this.MessageBoxService.Show(string.Format("Für die Anmeldung am Nordwerk Cloud-Service benötigen Sie ein neues Zertifikat.{0}Möchten Sie das Zertifikat jetzt beantragen?",
							Environment.NewLine), "Nordwerk Cloud-Service",
							MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.No)
							return true;
					}

					// After a successful non-legacy request the method calls itself once more, so
					// the newly installed certificate goes through the same store lookup and
					// validity check.
					if (RequestCertficate(neededRequestInfoFile ?? requestInfoFilePerUser, isLegacyMode))
					{
						// show splashscreen again
						SplashScreenService.ShowSplashScreen("UISplashScreenView");
						SplashScreenService.SetSplashScreenState("Zertifikate prüfen ...");
						SplashScreenService.SetSplashScreenProgress(6, 10);
						Thread.Sleep(TimeSpan.FromSeconds(0.1));

						if (isLegacyMode)
							return true;

						returnValue = VerifyCertificates(isLegacyMode);
					}

					#endregion

				}
				else
				{
					#region Renew Certificate

					// Request files left over from earlier runs are processed first.
					// requestInfo.xml belongs to the selected certificate, and each
					// requestInfo_<cn>.xml belongs to the issuer certificate with that common
					// name.
					var requestInfoFiles = Directory.GetFiles(applicationDataDirectory, "requestInfo*.xml", SearchOption.TopDirectoryOnly);
					if (requestInfoFiles.Length != 0)
					{
						foreach (var requestInfoFile in requestInfoFiles)
						{
							var requestInfoFileName = Path.GetFileName(requestInfoFile);

							if (string.Compare(requestInfoFileName, "requestInfo.xml", StringComparison.OrdinalIgnoreCase) == 0)
							{
								RenewCertificate(validCertificate, requestInfoFile);
							}
							else
							{
								// Get cn from file name
								int firstPosition = requestInfoFileName.IndexOf('_');
								int lastPosition = requestInfoFileName.IndexOf('.', firstPosition);
								if (firstPosition >= 0 && lastPosition >= 0)
								{
									// Example: for requestInfo_12345.xml the underscore is at
									// index 11 and the next dot at 17, so Substring(12, 5) yields
									// the common name 12345.
									var commonName = requestInfoFileName.Substring(firstPosition + 1, lastPosition - firstPosition - 1);

									// get released cert
									foreach (var certificate in certificates)
									{
										if (certificate.GetCommonName() == commonName)
										{
											RenewCertificate(certificate, requestInfoFile);
										}
									}
								}
							}
						}
					}

					// must be at least one released cert
					TimeSpan timeSpan = TimeSpan.MaxValue;
					foreach (var certificate in certificates)
					{
						// Keeps the smallest remaining lifetime over all issuer certificates. In
						// this branch at least one certificate exists, so the TimeSpan.MaxValue
						// start value is always replaced.
						timeSpan = TimeSpan.FromTicks(Math.Min((certificate.NotAfter - DateTime.Now).Ticks, timeSpan.Ticks));
					}

					// TimeSpan.Days truncates, so 10 days and 3 hours counts as 10. Certificates
					// with five or fewer days left get an OK/Cancel warning; the others get a
					// Yes/No question.
					if (timeSpan.Days <= settings.RenewPeriod)
					{
						// hide splashscreen
						if (SplashScreenService.IsSplashScreenActive)
							SplashScreenService.HideSplashScreen();

						MessageBoxResult requestRenewResult;
						if (timeSpan.Days <= 5)
						{
							requestRenewResult = this.MessageBoxService.Show(string.Format("Ihr Zertifikat läuft in {0} Tag(en) ab. Sie sollten jetzt eine Verlängerung beantragen, wenn Sie weiter mit dem Nordwerk Cloud-Service arbeiten möchten.", timeSpan.Days),
								"Warnung", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.OK);
						}
						else
						{
							requestRenewResult = this.MessageBoxService.Show(string.Format("Ihr Zertifikat läuft in {0} Tagen ab. Möchten Sie jetzt eine Verlängerung beantragen?", timeSpan.Days),
								"Frage", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
						}

						// OK and Yes both count as consent. Each certificate inside the renew
						// period is then renewed under its own requestInfo_<cn>.xml, so later runs
						// can pick up the result through the file scan above.
						if (requestRenewResult == MessageBoxResult.Yes || requestRenewResult == MessageBoxResult.OK)
						{
							// get released cert
							foreach (var certificate in certificates)
							{
								if ((certificate.NotAfter - DateTime.Now).Days <= settings.RenewPeriod)
								{
									RenewCertificate(certificate, Path.Combine(applicationDataDirectory, "requestInfo_" +
										certificate.GetCommonName() + ".xml"));
								}
							}
						}

						// show splashscreen again
						SplashScreenService.ShowSplashScreen("UISplashScreenView");
						SplashScreenService.SetSplashScreenState("Zertifikate prüfen ...");
						SplashScreenService.SetSplashScreenProgress(6, 10);
						Thread.Sleep(TimeSpan.FromSeconds(0.1));
					}

					// The renewal path reports success even if the user declined or a renewal was
					// only submitted, because the current certificate is still valid.
					returnValue = true;

					#endregion
				}

				#endregion

			}
			catch (Exception ex)
			{
				// hide splashscreen
				if (SplashScreenService.IsSplashScreenActive)
					SplashScreenService.HideSplashScreen();

				// Every failure in the flow ends here, including a cancelled login or request
				// dialog. The exception and the current stack are logged, and a wrapped exception
				// is shown instead of rethrowing.
				Logging.WriteException(ex);
				Logging.Write(Environment.StackTrace, LoggingSeverity.Error);
				MessageBoxService.Show(new Exception(string.Format("Fehler beim überprüfen der Zertifikate."), ex));
			}

			return returnValue;
		}

		/// <summary>
		/// Both flows end here. It checks the status of the request stored in requestInfoFile, or
		/// submits a new request if that file is missing, and returns true only when a certificate
		/// was installed or legacy mode lets the app go on. When a username and password are passed
		/// in, the login dialog is skipped; recursive calls use this to keep credentials they
		/// already have.
		/// </summary>
		private bool RequestCertficate(string requestInfoFile, bool isLegacyMode, string username = "", SecureString password = null)
		{
			bool returnValue = false;

			ExtendedMessageBoxResult result = null;

			if(!string.IsNullOrEmpty(username) && password != null)
            {
                // Builds a result with the same shape the login dialog returns, with the username
                // at index 0 and the SecureString at index 1, so the code below reads both cases
                // the same way.
                result = new ExtendedMessageBoxResult(MessageBoxResult.OK, new List<object> { username, password });
            }
			else
            {
				// hide splashscreen
				if (SplashScreenService.IsSplashScreenActive)
					SplashScreenService.HideSplashScreen();

				#region LoginWindow
				string login = string.Empty;
				if (File.Exists(requestInfoFile))
					login = "Für die Anmeldung am Nordwerk Cloud-Service haben Sie bereits ein neues Zertifikat beantragt. Um zu prüfen ob das Zertifikat ausgestellt wurde, müssen Sie sich mit Ihrem Hauptbenutzer anmelden." + Environment.NewLine + Environment.NewLine;
				else
					login = "Für die Anmeldung am Nordwerk Cloud-Service benötigen Sie ein neues Zertifikat. Um dieses Zertifikat zu beantragen, müssen Sie sich mit Ihrem Hauptbenutzer anmelden." + Environment.NewLine + Environment.NewLine;

				login += "Bitte geben Sie den Benutzernamen und das Kennwort für den Hauptbenutzer (Manager) ein.";

				// The retries count is handed to the login view along with the prompt. The prompt
				// text depends on whether a request file already exists.
				result = MessageBoxService.ShowExtended("UILoginMessageBoxView", this, retries,
					login, "Nordwerk Cloud-Service Client", MessageBoxButton.OKCancel,
					MessageBoxImage.Question, MessageBoxResult.OK);

				// Cancelling throws, and VerifyCertificates catches that and returns false.
				if (result.MessageBoxResult == MessageBoxResult.Cancel)
					throw new InvalidOperationException(string.Format("Sie müssen einen Benutzernamen und Kennwort eingeben um fortzufahren. Die Anwendung wird jetzt beendet."));
			}


			#endregion

			if (result.MessageBoxResult == MessageBoxResult.OK)
			{
				username = (result.ExtendedResults as List<object>)[0] as string;
				password = (result.ExtendedResults as List<object>)[1] as SecureString;

				// check username and register number
				if (username.Length < 5 || username.Left(5) != Data.Register)
				{
					#region UsernameToLong

					// hide splashscreen
					if (SplashScreenService.IsSplashScreenActive)
						SplashScreenService.HideSplashScreen();

					MessageBoxService.Show(string.Format("Der Benutzername '{0}' passt nicht zu der von Ihnen angegebenen Registriernummer. Bitte überprüfen Sie Ihre Eingabe.", username), "Hinweis",
						MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);

					returnValue = RequestCertficate(requestInfoFile, isLegacyMode);

					#endregion
				}
				else
				{
					try
					{
						// show splashscreen
						SplashScreenService.ShowSplashScreen("UISplashScreenView");
						SplashScreenService.SetSplashScreenState("Verbindung zum Zertifkatsdienst herstellen ...");
						SplashScreenService.SetSplashScreenProgress(6, 10);
						Thread.Sleep(TimeSpan.FromSeconds(0.1));

						// The service client takes the password as a plain string, so the
						// SecureString is converted at this point.
						using (CertRequestServiceClient certRequestServiceClient = CertRequestServiceClient.Create(username, password.ToUnsecureString()))
						{
							using (var unitOfWork = certRequestServiceClient.GetClientUnitOfWork())
							{
								SplashScreenService.SetSplashScreenState("Status des Zertifikatsantrags prüfen ...");
								SplashScreenService.SetSplashScreenProgress(7, 10);
								Thread.Sleep(TimeSpan.FromSeconds(0.1));

								#region Check CertificationRequest

								if (File.Exists(requestInfoFile))
								{
									var requestInfo = CertificationRequestInfo.UnSerialize(requestInfoFile);

									// The server request is matched by the stored identity and by
									// this machine's name, so a request file copied from another
									// machine finds nothing.
									var certificationRequest = new XPQuery<CertificationRequest>(unitOfWork)
										.Where(certrequest => certrequest.Identity == requestInfo.Identity
											&& certrequest.ClientMachineName == Environment.MachineName)
										.FirstOrDefault();

									// If the server no longer knows the request, the file is
									// deleted and the call repeats with the same credentials.
									// Because the file is now missing, that call submits a new
									// request without another login.
									if (certificationRequest == null)
									{
										File.Delete(requestInfoFile);
										returnValue = RequestCertficate(requestInfoFile, isLegacyMode, username, password);
									}
									else if (certificationRequest.Status == RequestStatus.Pending)
									{
										// hide splashscreen
										if (SplashScreenService.IsSplashScreenActive)
											SplashScreenService.HideSplashScreen();

										if (isLegacyMode)
										{
											MessageBoxService.Show("Das Zertifikat wurde noch nicht ausgestellt. Bitte versuchen Sie es später erneut.", "Nordwerk Cloud-Service Client", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
											// Legacy mode returns true so the app keeps running.
											// Outside legacy mode returnValue stays false, and the
											// message says the app will close.
											return true;
										}
										else
										{
											MessageBoxService.Show("Das Zertifikat wurde noch nicht ausgestellt. Bitte versuchen Sie es später erneut." +
												Environment.NewLine + "Die Anwendung wird jetzt beendet.", "Nordwerk Cloud-Service Client", MessageBoxButton.OK,
												MessageBoxImage.Information, MessageBoxResult.OK);
										}
									}
									else if (certificationRequest.Status == RequestStatus.Denied)
									{
										// hide splashscreen
										if (SplashScreenService.IsSplashScreenActive)
											SplashScreenService.HideSplashScreen();

										MessageBoxService.Show("Das Zertifikat konnte nicht ausgestellt werden. Bitte beantragen Sie ein neues Zertifikat." +
											Environment.NewLine + "Die Anwendung wird jetzt beendet.", "Nordwerk Cloud-Service Client", MessageBoxButton.OK,
											MessageBoxImage.Information, MessageBoxResult.OK);
										// A denied request's file is deleted, so the next run
										// submits a new request.
										File.Delete(requestInfoFile);
									}
									else if (certificationRequest.Status == RequestStatus.Issued)
									{
										SplashScreenService.SetSplashScreenState("Zertifikat wird installiert ...");
										SplashScreenService.SetSplashScreenProgress(8, 10);
										Thread.Sleep(TimeSpan.FromSeconds(0.1));

										// Installs the issued response, marks the request
										// Installed with the current time, removes the local file
										// and commits all of it in the unit of work.
										certificationRequest.InstallRespone();

										certificationRequest.Status = RequestStatus.Installed;
										certificationRequest.InstallDate = DateTime.Now;
										File.Delete(requestInfoFile);

										unitOfWork.CommitChanges();

										// hide splashscreen
										if (SplashScreenService.IsSplashScreenActive)
											SplashScreenService.HideSplashScreen();

										MessageBoxService.Show("Das Zertifikat wurde erfolgreich installiert.", "Nordwerk Cloud-Service Client", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
										returnValue = true;
									}
								}
								#endregion

								#region Request CertificationRequest
								else
								{
									// The new request is prefilled with the register. The request
									// dialog can change it, and the object it returns is what gets
									// submitted.
									var certReq = new CertificationRequest(unitOfWork) { Register = Data.Register };

									// hide splashscreen
									if (SplashScreenService.IsSplashScreenActive)
										SplashScreenService.HideSplashScreen();

									result = MessageBoxService.ShowExtended("CertRequestMessageBoxView", this, certReq, null,
										"Nordwerk Cloud-Service Client", MessageBoxButton.OKCancel,
										MessageBoxImage.Information, MessageBoxResult.OK);

									if (result.MessageBoxResult == MessageBoxResult.Cancel)
										throw new InvalidOperationException(string.Format("Sie müssen ein Zertifikat beantragen um fortzufahren. Die Anwendung wird jetzt beendet."));

									if (result.MessageBoxResult == MessageBoxResult.OK)
									{
										certReq = (result.ExtendedResults as List<object>)[0] as CertificationRequest;

										SplashScreenService.ShowSplashScreen("UISplashScreenView");
										SplashScreenService.SetSplashScreenState("Zertifikatsantrag wird übertragen ...");
										SplashScreenService.SetSplashScreenProgress(8, 10);
										Thread.Sleep(TimeSpan.FromSeconds(0.1));

										// Only after a successful submission is the identity
										// written to the request file and the unit of work
										// committed. If submission fails, no file is written and
										// the method returns false.
										if (certReq.CreateRequest(username, password.ToUnsecureString()))
										{
											var requestInfo = new CertificationRequestInfo()
											{
												Identity = certReq.Identity
											};
											requestInfo.Serialize(requestInfoFile);

											unitOfWork.CommitChanges();

											// hide splashscreen
											if (SplashScreenService.IsSplashScreenActive)
												SplashScreenService.HideSplashScreen();

											if (isLegacyMode)
											{
												MessageBoxService.Show("Das Zertifikat wurde erfolgreich beantragt. Der Kundendienst informiert Sie wenn das Zertifikat ausgestellt wurde.",
													"Nordwerk Cloud-Service Client", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
												return true;
											}
											else
											{
												MessageBoxService.Show("Das Zertifikat wurde erfolgreich beantragt. Der Kundendienst informiert Sie wenn das Zertifikat ausgestellt wurde." +
													" Die Anwendung wird jetzt beendet.",
													"Nordwerk Cloud-Service Client", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
											}
										}
									}
								}
								#endregion
							}
						}
					}
					catch (Exception ex)
					{
						// Authentication errors show their message, raise retries and restart the
						// flow with a fresh login. Any other exception is rethrown to
						// VerifyCertificates.
						if (ObjectServiceClient<Common.Core.Xpo.Service.Contract.IObjectService>.GetAuthenticationException(ex) != null)
						{
							// hide splashscreen
							if (SplashScreenService.IsSplashScreenActive)
								SplashScreenService.HideSplashScreen();

							MessageBoxService.Show(ObjectServiceClient<Common.Core.Xpo.Service.Contract.IObjectService>.GetAuthenticationException(ex));
							retries += 1;
							returnValue = RequestCertficate(requestInfoFile, isLegacyMode);
						}
						else
							throw;
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Works like the request flow, but the service client authenticates with the existing
		/// certificate, so no login is needed and no dialog is shown apart from the splash screen.
		/// It returns nothing, and its exceptions reach the catch in VerifyCertificates.
		/// </summary>
		private void RenewCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, string requestInfoFile)
		{
			SplashScreenService.SetSplashScreenState("Verbindung zum Zertifkatsdienst herstellen ...");
			SplashScreenService.SetSplashScreenProgress(6, 10);
			Thread.Sleep(TimeSpan.FromSeconds(0.1));

			using (CertRenewServiceClient certRenewServiceClient = CertRenewServiceClient.Create(certificate))
			{
				using (var unitOfWork = certRenewServiceClient.GetClientUnitOfWork())
				{

					if (File.Exists(requestInfoFile))
					{
						SplashScreenService.SetSplashScreenState("Status des Zertifikatsantrags prüfen ...");
						SplashScreenService.SetSplashScreenProgress(7, 10);
						Thread.Sleep(TimeSpan.FromSeconds(0.1));

						#region Check CertificationRequest

						var requestInfo = CertificationRequestInfo.UnSerialize(requestInfoFile);

						var certificationRequest = new XPQuery<CertificationRequest>(unitOfWork)
							.Where(certrequest => certrequest.Identity == requestInfo.Identity
								&& certrequest.ClientMachineName == Environment.MachineName)
							.FirstOrDefault();

						// If the request is unknown on the server, the file is deleted and the
						// method calls itself. With the file gone, that call submits a new renewal
						// request.
						if (certificationRequest == null)
						{
							File.Delete(requestInfoFile);
							RenewCertificate(certificate, requestInfoFile);
						}
						else if (certificationRequest.Status == RequestStatus.Issued)
						{
							SplashScreenService.SetSplashScreenState("Zertifikat wird installiert ...");
							SplashScreenService.SetSplashScreenProgress(8, 10);
							Thread.Sleep(TimeSpan.FromSeconds(0.1));

							certificationRequest.InstallRespone();

							certificationRequest.Status = RequestStatus.Installed;
							certificationRequest.InstallDate = DateTime.Now;
							File.Delete(requestInfoFile);

							unitOfWork.CommitChanges();
						}

						#endregion
					}
					else
					{
						#region Request CertificationRequest

						// Unlike the new-certificate flow, no Register is set here;
						// CreateRenewRequest gets the certificate to renew.
						var certReq = new CertificationRequest(unitOfWork);

						SplashScreenService.SetSplashScreenState("Verlängerungsantrag wird übertragen ...");
						SplashScreenService.SetSplashScreenProgress(8, 10);
						Thread.Sleep(TimeSpan.FromSeconds(0.1));

						if (certReq.CreateRenewRequest(certificate))
						{
							var requestInfo = new CertificationRequestInfo()
							{
								Identity = certReq.Identity
							};
							// The file is written only when the renewal request was created, and
							// the server-side object is committed right after it.
							requestInfo.Serialize(requestInfoFile);

							unitOfWork.CommitChanges();
						}

						#endregion
					}
				}
			}
		}

		#region OnParentViewModelChanged

		/// <summary>
		/// The message box and splash screen services are taken over from the parent only when it
		/// is an IAppLauncher. With any other parent they stay null, and every flow in this class
		/// calls them.
		/// </summary>
		protected override void OnParentViewModelChanged(object parentViewModel)
		{
			base.OnParentViewModelChanged(parentViewModel);

			if (this.ParentViewModel is IAppLauncher)
			{
				var parentController = this.GetParentViewModel<IAppLauncher>();
				this.MessageBoxService = parentController.MessageBoxService;
				this.SplashScreenService = parentController.SplashScreenService;
			}
		}

		#endregion

		#endregion
	}
}
