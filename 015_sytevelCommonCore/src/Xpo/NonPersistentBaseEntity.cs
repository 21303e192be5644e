/*
 * Base for entities that XPO does not store. It builds on XPBaseEntity and lists its interfaces
 * again. The constructor runs the validation extension right after the base constructor returns.
 * The explicit IEntity.Changed event passes subscriptions straight to XPO's own Changed event, so
 * IEntity listeners get the same object change notifications.
 */
using NLog;
using System.Collections.Concurrent;
using System.ComponentModel;

using DevExpress.Xpo;

using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;

using sytevel.Common.Data.Abstractions;

using System.Xml.Serialization;
using sytevel.Common.Core.Xpo.Enumerations;

namespace sytevel.Common.Core.Xpo
{
    [NonPersistent]
    public class NonPersistentBaseEntity : XPBaseEntity, IEntity, IXPSessionProvider, IXPNotifyDataErrorInfo, INotifyDataErrorInfo, ISupportObjectDescriptor, ISupportIdDescriptor, ISupportSessionDescriptor, ISupportEntityServer
    {
        private readonly static Logger logger = LogManager.GetCurrentClassLogger();

        public static void BuildMetadata(XPMetadataBuilder<NonPersistentBaseEntity> builder)
        {
        }

        public NonPersistentBaseEntity(Session session) : base(session)
        {
            this.Validate(true);
        }

        /// <summary>
        /// Re-implemented here because the class names IEntity again; add and remove go directly to
        /// base.Changed.
        /// </summary>
        event ObjectChangeEventHandler IEntity.Changed
        {
            add
            {
                base.Changed += value;
            }

            remove
            {
                base.Changed -= value;
            }
        }
    }
}
