using System;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;
using sytevel.Common.DependencyInjection;

namespace sytevel.Common.Core.Xpo.Extensions
{
    /// <summary>
    /// Session helpers: where the session runs (object service or its client), its channel, data
    /// layer, contexts and entities by key.
    /// </summary>
    public static class XpoExtensions
    {
        /// <summary>
        /// True for a session of the object service itself (data layer of the service).
        /// </summary>
        public static bool IsObjectService(this Session session)
        {
            return session.DataLayer is IServiceDataLayer;
        }

        /// <summary>
        /// True for a session that reaches its data through the object service (client data layer
        /// or the serializable client object layer that object service clients set up).
        /// </summary>
        public static bool IsObjectServiceClient(this Session session)
        {
            return session.DataLayer is IClientDataLayer || session.ObjectLayer is SerializableObjectLayerClient;
        }

        /// <summary>
        /// The service channel of the client data layer behind the session.
        /// </summary>
        public static TContract GetChannel<TContract>(this Session session) where TContract : class, ICachedObjectService
        {
            var clientDataLayer = session.DataLayer as IClientDataLayer;
            ExceptionFactory.ThrowIf(clientDataLayer?.Client == null, "Die Session '{0}' ist nicht mit einem Objektdienst verbunden.", session);

            return clientDataLayer.Client.GetChannel<TContract>();
        }

        /// <summary>
        /// The data layer of the session as T, or null when it is of another type.
        /// </summary>
        public static T GetDataLayer<T>(this Session session) where T : class
        {
            return session.DataLayer as T;
        }

        /// <summary>
        /// One context per type and unit of work: the context registered in the unit of work under
        /// the type's full name, else a new one (registered for the next call).
        /// </summary>
        public static IEntityContext GetEntityContext(this Session session, Type contextType)
        {
            var unitOfWork = session as XPUnitOfWork;
            var context = unitOfWork?.GetNonPersistentObjectByKey(contextType.FullName) as IEntityContext;
            if (context == null)
            {
                context = (IEntityContext)InstanceFactory.CreateInstance(contextType, session);
                unitOfWork?.AddNonPersistentObject(context);
            }

            return context;
        }

        public static TEntity GetEntityByKey<TEntity>(this Session session, object key, bool alwaysGetFromDb = false) where TEntity : class, IEntity
        {
            return GetEntityByKey(session, typeof(TEntity), key, alwaysGetFromDb) as TEntity;
        }

        /// <summary>
        /// Looks first among the entities the unit of work created and its non-persistent objects,
        /// then, for a persistent type, in the session and the database (with alwaysGetFromDb the
        /// values found are read again from the database). An empty key finds nothing.
        /// </summary>
        public static IEntity GetEntityByKey(this Session session, Type entityType, object key, bool alwaysGetFromDb = false)
        {
            if (key == null || (key is string text && string.IsNullOrEmpty(text)))
            {
                return null;
            }

            if (session is XPUnitOfWork unitOfWork)
            {
                IEntity entity = unitOfWork.GetUnsavedEntityByKey(key as string) ?? unitOfWork.GetNonPersistentObjectByKey(key);
                if (entity != null && entityType.IsInstanceOfType(entity))
                {
                    return entity;
                }
            }

            var classInfo = session.GetClassInfo(entityType);
            if (!classInfo.IsPersistent)
            {
                return null;
            }

            var found = session.GetObjectByKey(classInfo, key) as IEntity;
            if (found != null && alwaysGetFromDb)
            {
                session.Reload(found);
            }

            return found;
        }
    }
}
