/*
 * Turns the caller's WCF security context into a SessionData holding Login, Registration and
 * FullName, and builds faults whose text chains an exception's messages. The public Authenticate
 * chooses the identity and whether Windows authentication applies, then hands both to the private
 * overload, which fills SessionData by authentication kind. That overload throws when no Login
 * could be derived, so a returned SessionData always has a non-empty Login.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using NLog;
using sytevel.Common.Extensions;
using sytevel.Service.Core.Security;

namespace sytevel.Service.Core.Extensions {
	public static class ServiceBaseExtensions {
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		internal static SessionData Authenticate(this ServiceSecurityContext serviceSecurityContext) {
			// Mono's WCF sets no ServiceSecurityContext (Current stays null); there the caller is the identity
			// that the host's user-name check left with the request.
			if (serviceSecurityContext == null) {
				return Authenticate(UserNameCredentialsInspector.GetCallerIdentity(OperationContext.Current), false);
			}

			logger.Debug("AuthenticationType: '{0}'", serviceSecurityContext.PrimaryIdentity.AuthenticationType);
			logger.Debug("PrimaryIdentity: '{0}'", serviceSecurityContext.PrimaryIdentity.Name);
			logger.Debug("WindowsIdentity: '{0}'", serviceSecurityContext.WindowsIdentity.Name);
			logger.Debug("ImpersonationLevel: '{0}'", serviceSecurityContext.WindowsIdentity.ImpersonationLevel);

			// The WindowsIdentity's IsAuthenticated flag decides which branch of the private
			// overload fills the session data.
			return Authenticate(serviceSecurityContext.PrimaryIdentity, serviceSecurityContext.WindowsIdentity.IsAuthenticated);
		}

		private static SessionData Authenticate(IIdentity primaryIdentity, bool isWindowsAuthenticated) {
			var sessionData = new SessionData();

			string fullname = "";

			if (isWindowsAuthenticated) {
				fullname = primaryIdentity.Name;
				sessionData.FullName = fullname;
				// Login is assigned only for names containing a backslash; a name without one
				// leaves Login unassigned here.
				if (!string.IsNullOrEmpty(fullname) && fullname.Contains(@"\")) {
					sessionData.Login = fullname.SubstringAfter(@"\", StringComparison.OrdinalIgnoreCase);
				}

				// Registration is the first five characters of Login, set only when Login has at
				// least five and the check on them passes, e.g. "12345abc" gives "12345".
				if (!string.IsNullOrEmpty(sessionData.Login) && sessionData.Login.Length >= 5
				    && sessionData.Login.Left(5).IsNumeric()) {
				    sessionData.Registration = sessionData.Login.Substring(0, 5);
				}
			}
			else {
				var iIdentity = primaryIdentity;
				if (iIdentity.AuthenticationType == "X509") {
                    // The name is split on ';' and the first part starting with "CN=" is taken,
                    // e.g. "O=x;CN=12345ab" gives "CN=12345ab", so Login is "12345ab" and
                    // Registration "12345".
                    var cn = iIdentity.Name.Split(';').Where(value => value.StartsWith("CN=")).FirstOrDefault();
                    ExceptionFactory.ThrowIf(string.IsNullOrEmpty(cn), "Der Benutzer konnte nicht vom Zertifikat ermittelt werden.");
                    sessionData.Login = cn.Substring(3);
                    sessionData.Registration = cn.Substring(3, 5);
                    sessionData.FullName = sessionData.Login;
                }
				else if (iIdentity.AuthenticationType == "UserNamePasswordValidator") {
					// Login and FullName are the whole name; Registration is its first five
					// characters.
					sessionData.Login = iIdentity.Name;
					sessionData.Registration = iIdentity.Name.Substring(0, 5);
					sessionData.FullName = iIdentity.Name;
				}
			}

            // Throws with the identity's name when Login is null or empty.
            ExceptionFactory.ThrowIf(string.IsNullOrEmpty(sessionData.Login), "Der Benutzername für die Identität '{0}' konnte nicht ermittelt werden.",
              primaryIdentity.Name);

			return sessionData;
		}

		/// <summary>
		/// Joins the messages of e and each inner exception, each followed by "\n", e.g. outer "A"
		/// with inner "B" gives "A\nB\n"; code becomes the fault code text.
		/// </summary>
		public static FaultException CreateFaultException(this IServiceBase serviceBase, Exception e, int code, string verb) {
			string message = "";

			while (e != null) {
				message += $"{e.Message}\n";
				e = e.InnerException;
			}

			return new FaultException(message, new FaultCode(code.ToString()), verb);
		}
	}
}
