using System;
using DevExpress.Xpo;
using sytevel.Common.DependencyInjection;

namespace sytevel.Common.Core.Xpo.Extensions
{
    /// <summary>
    /// The session questions the client's editors ask: whether the session behind a context is
    /// already disposed, and the auto-complete context of a type.
    /// </summary>
    public static class SessionContextExtensions
    {
        public static bool IsDisposed(this Session session)
        {
            return session.HasBeenDisposed;
        }

        /// <summary>
        /// One context per type and unit of work, like GetEntityContext: the one registered in the
        /// unit of work under the type's full name, else a new one (registered for the next call).
        /// </summary>
        public static IAutoCompleteContext GetAutoCompleteContext(this Session session, Type contextType)
        {
            var unitOfWork = session as XPUnitOfWork;
            var context = unitOfWork?.GetNonPersistentObjectByKey(contextType.FullName) as IAutoCompleteContext;
            if (context == null)
            {
                context = (IAutoCompleteContext)InstanceFactory.CreateInstance(contextType, session);
                unitOfWork?.AddNonPersistentObject(context);
            }

            return context;
        }
    }
}
