/*
 * Each instance authenticates the caller from the WCF security context when it is constructed. It
 * records the resulting session data under the WCF session id in a static dictionary and removes
 * the entry again in Dispose, which also runs when the channel closes or faults. Login details
 * come from that session data. Static helpers reach the current instance or its dictionary entry
 * through OperationContext. ExecuteAtServer resolves a type by name, loads or creates an entity in
 * a fresh unit of work on DataLayer, and invokes a named method on it by reflection.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using NLog;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Search;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;
using sytevel.Common.Extensions;
using sytevel.Service.Core.Extensions;
using sytevel.Service.Core.Security;
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.ServiceModel;

namespace sytevel.Service.Core.Xpo.Service
{
    public abstract partial class CachedObjectServiceBase : CachedDataStoreService, IServiceBase, ICachedObjectService
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all instances. An entry lives from construction until Dispose for that session
        /// id, which lets static code find the login of the current call.
        /// </summary>
        static ConcurrentDictionary<string, SessionData> sessionDictionary = new ConcurrentDictionary<string, SessionData>();
        /// <summary>
        /// Set once in the constructor. Registration, Login and LoginFullName all read from it.
        /// </summary>
        SessionData sessionData;

        protected static SessionData Authenticate(ServiceSecurityContext serviceSecurityContext)
        {
            return serviceSecurityContext.Authenticate();
        }

        public CachedObjectServiceBase(ICachedDataStore cachedDataStore)
            : base(cachedDataStore)
        {
            Caption = Assembly.GetExecutingAssembly().Hello();
            // These XPO defaults are static, so every new instance clears the process-wide default
            // data layer and session again.
            XpoDefault.DataLayer = null;
            XpoDefault.Session = null;
            FullTextSearch.RegisterFunctions();

            // Zugriffsrechte setzen Die Authentifizierung muss bereits stattgefunden haben.
            sessionData = Authenticate(ServiceSecurityContext.Current);
            // Die SessionId muss irgendwie zweifelsfrei ermittelbar sein bzw. erzeugt werden.
            // die OperationContext stellt ein SessionId zur Verfügung, welches bereits eindeutig ist.

            if ((SessionId = OperationContext.Current.SessionId) != null)
            {
                // TryAdd keeps an existing entry if one is already stored for the same session id.
                sessionDictionary.TryAdd(SessionId, sessionData);

                // Closing or faulting the channel ends the session, and both handlers call Dispose
                // to drop the dictionary entry.
                OperationContext.Current.Channel.Closed += new EventHandler(Channel_Closed);
                OperationContext.Current.Channel.Faulted += new EventHandler(Channel_Faulted);
            }
            else
            {
                // Bindings without sessions give a null id. Such instances never enter the
                // dictionary and get no channel handlers.
                SessionId = "<none>";
            }
            logger.Debug("Verbindung hergestellt, SessionId={0}", SessionId);
        }

        public string SessionId { get; private set; }

        public string Caption { get; protected set; }

        #region +++++ Einstiegspunkt
        public string Registration
        {
            get { return sessionData.Registration; }
        }

        public string Login
        {
            get { return sessionData.Login; }
        }

        public string LoginFullName
        {
            get { return sessionData.FullName; }
        }
        #endregion

        /// <summary>
        /// Null when the service instance of the current operation does not implement IServiceBase.
        /// </summary>
        public static IServiceBase Current
        {
            get { return System.ServiceModel.OperationContext.Current.InstanceContext.GetServiceInstance() as IServiceBase; }
        }

        /// <summary>
        /// Zu dieser SessionId den Anzeigenamen zurückgeben.
        /// </summary>
        public static string GetLoginFullName()
        {
            // Stays empty outside a session, or when no entry exists for it, for example after
            // Dispose removed it.
            string fullName = string.Empty;
            string sessionId = OperationContext.Current.SessionId;
            if (string.IsNullOrEmpty(sessionId) == false && sessionDictionary.ContainsKey(sessionId))
            {
                fullName = sessionDictionary[sessionId].FullName;
            }
            return fullName;
        }

        public static UnitOfWork GetSessionUnitOfWork()
        {
            UnitOfWork unitOfWork = null;
            // Returns null when the instance has no data layer. Otherwise it returns a new unit of
            // work on each call, which the caller owns.
            CachedObjectServiceBase serviceBase = (System.ServiceModel.OperationContext.Current.InstanceContext.GetServiceInstance() as CachedObjectServiceBase);
            if (serviceBase.DataLayer != null)
            {
                unitOfWork = new XPUnitOfWork(serviceBase.DataLayer, null);
            }
            return unitOfWork;
        }

        /// <summary>
        /// Any derived class whose DataLayer getter builds a layer from a dictionary must override
        /// this.
        /// </summary>
        protected virtual XPDictionary GetDictionary()
        {
            throw new NotSupportedException();
        }

        public OperationResult<string> Hello()
        {
            logger.Info("sending 'Hello'");
            // The greeting is built inside Execute, which wraps it into the returned
            // OperationResult.
            return Execute(() =>
            {
                return Environment.NewLine + string.Format("Guten Tag {0}, Sie sind verbunden mit {1}", Login, Caption);
            });
        }

        /// <summary>
        /// Standardkommando an der Datenbank ausführen.
        /// </summary>
        /// <param name="identity">Der eindeutige Bezeichner des Objektes.</param>
        /// <param name="command">Der zu ausführende Befehl.</param>
        /// <param name="args">Die Parameter die der Befehl benötigt.</param>
        public object ExecuteAtServer(string typeName, string identity, string command, object[] args, bool commitWhenDone = true)
        {
            // The type is looked up only in the assembly of the concrete service class. For
            // typeName "Orders.Invoice", the lookup string is "Orders.Invoice, " followed by that
            // assembly's full name. Any exception in the try, including the argument checks, goes
            // to ThrowFaultException with code 1000 and the command name.
            object result = null;
            try
            {
                // Typen ermitteln
                Type type = Type.GetType(string.Format("{0}, {1}", typeName, Assembly.GetAssembly(GetType()).FullName));
                if (type == null) throw new ArgumentNullException("type");
                // identity is required even for non-persistent types, where it is not used.
                if (string.IsNullOrEmpty(identity)) throw new ArgumentNullException("identity");
                if (string.IsNullOrEmpty(command)) throw new ArgumentNullException("command");

                // Session erstellen
                using (Session session = new XPUnitOfWork(DataLayer, "ExecuteAtServer"))
                {
                    // Only an attribute on the type itself counts, because inherit is false.
                    bool nonPersistent = type.GetCustomAttribute(typeof(NonPersistentAttribute), false) != null;
                    if (nonPersistent)
                    {
                        // A non-persistent type needs a constructor that takes the session, and
                        // the call goes to this fresh instance.
                        IEntity @object = (IEntity)Activator.CreateInstance(type, session);
                        if (@object != null)
                        {
                            result = @object.GetType().InvokeMember(command, BindingFlags.InvokeMethod, null, @object, args);
                            // The cast holds because the session was created as an XPUnitOfWork.
                            // Without commitWhenDone, nothing is committed before the using block
                            // disposes the session.
                            if (commitWhenDone)
                            {
                                ((UnitOfWork)session).CommitChanges();
                            }
                        }
                    }
                    else
                    {
                        // The identity string is used directly as the key. If no object is found,
                        // or it is not an IEntity, nothing is invoked or committed and null is
                        // returned.
                        IEntity obj = session.GetObjectByKey(type, identity) as IEntity;
                        if (obj != null)
                        {
                            result = obj.GetType().InvokeMember(command, BindingFlags.InvokeMethod, null, obj, args);
                            if (commitWhenDone)
                            {
                                ((UnitOfWork)session).CommitChanges();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionFactory.ThrowFaultException(1000, command, ex.Message);
            }
            return result;
        }
        #region +++++ Channel_Closed
        void Channel_Closed(object sender, System.EventArgs e)
        {
            logger.Trace("Kommunikationskanal für die SessionId: '{0}' geschlossen.", SessionId);
            Dispose();
        }
        #endregion

        #region +++++ Channel_Faulted
        void Channel_Faulted(object sender, System.EventArgs e)
        {
            logger.Trace("Kommunikationskanal für die SessionId: '{0}' fehlerhaft.", SessionId);
            Dispose();
        }
        #endregion

        #region +++++ Dispose
        public virtual void Dispose()
        {
            // Falls der Kommunikationskanal noch aktiv ist, die Event-Handler abmelden.
            if (OperationContext.Current != null && OperationContext.Current.Channel != null)
            {
                OperationContext.Current.Channel.Closed -= new System.EventHandler(Channel_Closed);
                OperationContext.Current.Channel.Faulted -= new System.EventHandler(Channel_Faulted);
            }
            lock (sessionDictionary)
            {
                if (sessionDictionary.ContainsKey(this.SessionId))
                {
                    sessionDictionary.TryRemove(this.SessionId, out _);
                }
            }
            logger.Trace("Das Service Objekt für die Sitzung {0} wurde verworfen.", this.SessionId);
        }
        #endregion
    }
}
