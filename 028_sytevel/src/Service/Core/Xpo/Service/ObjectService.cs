/*
 * Per-connection WCF service base that authenticates the caller on construction and records the
 * result in a static dictionary keyed by WCF session id. Static properties such as Serial and
 * Login look up the current request's session there, so they work from any code running inside an
 * operation. Account data layers are cached per registration in a static dictionary shared by all
 * sessions, and a single static service data layer sits beside them. Channel close or fault calls
 * Dispose, which removes the session and disposes a cached layer once no other session still needs
 * it. ExecuteAtServer calls a public method by name on an entity through a fresh unit of work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using NLog;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;
using sytevel.Service.Core.Extensions;
using sytevel.Service.Core.Security;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Extensions;
using sytevel.Service.Core.CloudService;

using sytevel.Config.Service.Core.Xpo;

namespace sytevel.Service.Core.Xpo.Service {
	public abstract partial class ObjectService : SerializableObjectLayerService, IObjectService {
		protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Shared by all instances; every read and write takes a lock on it.
		/// </summary>
		private static Dictionary<string, SessionData> sessionDictionary = new Dictionary<string, SessionData>();
		private SessionData sessionData;
		/// <summary>
		/// Keyed by the layer's Registration, so sessions with the same registration share one
		/// layer.
		/// </summary>
		private static Dictionary<string, IDBAccountDataLayer> accountDataLayerDictionary = new Dictionary<string, IDBAccountDataLayer>();

		private string sessionID = string.Empty;

		public ObjectService()
			: base(new ObjectServiceProxy()) {
			Caption = Assembly.GetExecutingAssembly().Hello();
			XpoDefault.DataLayer = null;
			XpoDefault.Session = null;

			// Authenticate throws when no login can be derived, so a failed caller gets no session
			// entry.
			this.sessionData = ServiceSecurityContext.Current.Authenticate();

			// Sessionless bindings give a null SessionId; then nothing is registered and the
			// static lookups return empty strings for that caller.
			if ((sessionID = OperationContext.Current.SessionId) != null) {
				lock (sessionDictionary) {
					// Add throws if the same session id is already present.
					sessionDictionary.Add(sessionID, this.sessionData);
				}
				OperationContext.Current.Channel.Closed += Channel_Closed;
				OperationContext.Current.Channel.Faulted += Channel_Faulted;
			}
			else {
				sessionID = "<none>";
			}

      logger.Debug("connection established, sessionID={0}", sessionID);
		}

		/// <summary>
		/// Returns the cached account layer for the caller or null, in which case the caller is
		/// expected to create one and store it via SetAccountDataLayer.
		/// </summary>
		protected static IDBAccountDataLayer GetAccountDataLayer() {
			IDBAccountDataLayer resultDataLayer = null;
			// Serial takes the session lock itself, so it is read before the account lock is
			// taken.
			string currentSerial = Serial;

			lock (accountDataLayerDictionary) {
				if (new Settings().UseImpersonationWhenAvailable 
				  && ServiceSecurityContext.Current.WindowsIdentity.ImpersonationLevel >= TokenImpersonationLevel.Impersonation) {
					using (ServiceSecurityContext.Current.WindowsIdentity.Impersonate()) {
						// Under impersonation the key is the registration from the account info,
						// not the session's Serial.
						IAccountInfo accountInfo = CurrentEnvironment.GetAccountInfo(CurrentUserInfo.Current.Registration);

						if (accountDataLayerDictionary.TryGetValue(accountInfo.Registration, out resultDataLayer)) {
							// Layers are stored under their own Registration, so this check guards
							// the key and the layer against disagreeing.
							ExceptionFactory.ThrowIf(!resultDataLayer.Registration.Equals(accountInfo.Registration),
							  "Der Zugriff auf den Datenbanklayer vom Typ '{0}' für den Account '{1}' wurde verweigert.",
							  resultDataLayer.GetType(),
							  accountInfo.Registration);
						}
					}
				}
				else {
				    logger.Debug("use DataService Rights for serial='{0}'", currentSerial);
				    string serial = currentSerial;
				    if (accountDataLayerDictionary.TryGetValue(serial, out resultDataLayer)) {
				        ExceptionFactory.ThrowIf(!resultDataLayer.Registration.Equals(serial),
				          "Der Zugriff auf den Datenbanklayer vom Typ '{0}' für den Account '{1}' wurde verweigert.",
				          resultDataLayer.GetType(),
				          serial);
				    }

				}
			}

			return resultDataLayer;
		}

		/// <summary>
		/// The first layer stored for a registration wins; a later one is not cached, yet the
		/// argument is still returned to the caller.
		/// </summary>
		protected static IDBAccountDataLayer SetAccountDataLayer(IDBAccountDataLayer datalayer) {
			ExceptionFactory.ThrowIfArgumentIsNull(datalayer, "datalayer", "Der Wert für den Datenbanklayer darf nicht leer sein.");

			lock (accountDataLayerDictionary) {
				IDBAccountDataLayer internDatalayer = null;
				if (!accountDataLayerDictionary.TryGetValue(datalayer.Registration, out internDatalayer)) {
					accountDataLayerDictionary.Add(datalayer.Registration, datalayer);
				}
			}

			return datalayer;
		}

    /// <summary>
    /// One layer for the whole service; it can be set again only after Dispose has cleared it.
    /// </summary>
    private static IDBDataLayer serviceDataLayer = null;


    [EditorBrowsable(EditorBrowsableState.Never)]
    protected static IDBDataLayer GetServiceDataLayer() {
      return serviceDataLayer;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    protected static IDBDataLayer SetServiceDataLayer(IDBDataLayer datalayer) {
			ExceptionFactory.ThrowIfArgumentIsNull(datalayer, "datalayer", "Der Wert für den Datenbanklayer darf nicht leer sein.");
			// Throws when a layer is already set.
			ExceptionFactory.ThrowIf(serviceDataLayer != null, "Der Datenbanklayer für den Service kann nicht gesetzt werden, da dieser bereits existiert.");

			serviceDataLayer = datalayer;

			return datalayer;
		}

    /// <summary>
    /// Reads the DataLayer of the service instance serving the current operation; null when it has
    /// none.
    /// </summary>
    public static IDBDataLayer GetSessionDataLayer() {
			IDBDataLayer resultDataLayer = null;

			ObjectService objectService = OperationContext.Current.InstanceContext.GetServiceInstance() as ObjectService;

			if (objectService.DataLayer != null) {
				resultDataLayer = objectService.DataLayer;
			}

			return resultDataLayer;
		}

		/// <summary>
		/// Creates a new XPUnitOfWork on each call, which the caller owns and must dispose; null
		/// when the instance has no data layer.
		/// </summary>
		public static UnitOfWork GetSessionUnitOfWork() {
			UnitOfWork unitOfWork = null;

			ObjectService objectService = OperationContext.Current.InstanceContext.GetServiceInstance() as ObjectService;

			if (objectService.DataLayer != null) {
				unitOfWork = new XPUnitOfWork(objectService.DataLayer);
			}

			return unitOfWork;
		}

		/// <summary>
		/// Closing and faulting both lead to the same Dispose.
		/// </summary>
		private void Channel_Closed(object sender, EventArgs e) {
			logger.Trace("channel for sessionID: '{0}' closed", sessionID);
			Dispose();
		}

		private void Channel_Faulted(object sender, EventArgs e) {
			logger.Trace("channel for sessionID: '{0}' faulted", sessionID);
			Dispose();
		}

		protected static string Caption {
			get;
			set;
		}

		protected string SessionID {
			get {
				return sessionID;
			}
		}

		/// <summary>
		/// Registration of the current request's session, or an empty string for an unknown or
		/// missing session.
		/// </summary>
		public static string Serial {
			get {
				string result = string.Empty;

				string sessionID = OperationContext.Current.SessionId;
				lock (sessionDictionary) {
					if (!string.IsNullOrEmpty(sessionID) && sessionDictionary.ContainsKey(sessionID)) {
						result = sessionDictionary[sessionID].Registration;
					}
				}

				return result;
			}
		}

		public static string Login {
			get {
				string result = string.Empty;

				string sessionID = OperationContext.Current.SessionId;
				lock (sessionDictionary) {
					if (!string.IsNullOrEmpty(sessionID) && sessionDictionary.ContainsKey(sessionID)) {
						result = sessionDictionary[sessionID].Login;
					}
				}

				return result;
			}
		}

		public static string LoginFullname {
			get {
				string result = string.Empty;

				string sessionID = OperationContext.Current.SessionId;
				lock (sessionDictionary) {
					if (!string.IsNullOrEmpty(sessionID) && sessionDictionary.ContainsKey(sessionID)) {
						result = sessionDictionary[sessionID].FullName;
					}
				}

				return result;
			}
		}

		public OperationResult<string> Hello() {
			logger.Info("sending 'Hello'");

			return Execute(() => {
				return string.Format("\nHello {0}, you are connected to {1}", sessionData.Login, Caption);
			});
		}

		public object ExecuteAtServer(string typeName, string identity, string command, object[] args, bool commitWhenDone = true) {
			object result = null;

			try {
				// The type name is resolved only in the assembly of the concrete service class.
				Type type = Type.GetType(string.Format("{0}, {1}", typeName, Assembly.GetAssembly(this.GetType()).FullName));
				if (type == null) {
					throw new ArgumentNullException("type");
				}

				if (!typeof(IEntity).IsAssignableFrom(type) || type.IsAbstract) {
					throw new ArgumentException(string.Format("Type '{0}' is not an entity.", typeName), "typeName");
				}

				if (string.IsNullOrEmpty(identity)) {
					throw new ArgumentNullException("identity");
				}

				if (string.IsNullOrEmpty(command)) {
					throw new ArgumentNullException("command");
				}

				using (UnitOfWork unitOfWork = GetSessionUnitOfWork()) {
					// Non-persistent types are constructed fresh with the unit of work; persistent
					// ones are loaded by key from identity.
					if (type.GetCustomAttribute(typeof(NonPersistentAttribute), false) != null) {
						IEntity obj = (IEntity)Activator.CreateInstance(type, unitOfWork);
						if (obj != null) {
							result = obj.GetType().InvokeMember(command, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, args);
							// Changes are committed only when commitWhenDone is true; otherwise
							// they end with the unit of work.
							if (commitWhenDone) {
								unitOfWork.CommitChanges();
							}
						}
					}
					else {
						IEntity obj = unitOfWork.GetObjectByKey(type, identity) as IEntity;
						// An object not found for the key leaves result null without raising an
						// error.
						if (obj != null) {
							result = obj.GetType().InvokeMember(command, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, args);
							if (commitWhenDone) {
								unitOfWork.CommitChanges();
							}
						}
					}
				}
			}
			catch (Exception e) {
				// command nicht gefunden -> Error Code 1000:
				ExceptionFactory.ThrowFaultException(1000, command, e.Message);
			}

			return result;
		}

		protected FaultException CreateFaultException(Exception e, int code, string verb) {
			string message = "";

			while (e != null) {
				message += string.Format("{0}\n", e.Message);
				e = e.InnerException;
			}

			return new FaultException(message, new FaultCode(code.ToString()), verb);
		}

		/// <summary>
		/// Removes this session and disposes shared layers no other session still needs.
		/// </summary>
		public virtual void Dispose() {
			if (OperationContext.Current != null && OperationContext.Current.Channel != null) {
				OperationContext.Current.Channel.Closed -= Channel_Closed;
				OperationContext.Current.Channel.Faulted -= Channel_Faulted;
			}

			// Both locks are nested in this order, session dictionary first.
			lock (sessionDictionary) {
				// AccountDataLayer disposen
				if (accountDataLayerDictionary.Count() > 0) {
					lock (accountDataLayerDictionary) {
						SessionData currentSessionData = null;

						if (!string.IsNullOrEmpty(sessionID) && sessionDictionary.TryGetValue(sessionID, out currentSessionData)) {
							string registration = currentSessionData.Registration;
							// The account layer for this registration is disposed only when no
							// other session shares the registration.
							if (sessionDictionary.Where(sessiondata => sessiondata.Key != sessionID
								&& sessiondata.Value.Registration == registration).Count() == 0) {
								IDBAccountDataLayer innerLayer = null;

								if (accountDataLayerDictionary.TryGetValue(registration, out innerLayer)) {
									logger.Trace("dispose accontDataLayer of type '{0}' for account '{1}'",
										innerLayer.GetType(),
										innerLayer.Registration);
									innerLayer.Dispose();
									accountDataLayerDictionary.Remove(registration);
								}
							}
						}
					}
				}

				// The service layer is disposed when this is the last registered session.
				if (serviceDataLayer != null && sessionDictionary.Where(sessiondata => sessiondata.Key != sessionID).Count() == 0) {
					logger.Trace("dispose serviceDataLayer of type '{0}'", serviceDataLayer.GetType());

					serviceDataLayer.Dispose();
					serviceDataLayer = null;
				}
				

				if (sessionDictionary.ContainsKey(sessionID)) {
					sessionDictionary.Remove(sessionID);
				}
			}

			logger.Trace("service object for session {0} disposed", sessionID);
		}
	}
}
