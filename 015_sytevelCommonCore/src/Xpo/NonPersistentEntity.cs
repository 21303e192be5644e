/*
 * Abstract non-stored entity that still carries a 32-character string key, made from a new GUID in
 * AfterConstruction when the key is null or empty, so unsaved objects can be told apart by
 * identity. The Default hook lets subclasses set starting values before XPBaseEntity's
 * construction step runs validation.
 */
using DevExpress.Xpo;

using NLog;

using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Core.Xpo.Enumerations;

using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace sytevel.Common.Core.Xpo
{
    [NonPersistent]
    public abstract class NonPersistentEntity : NonPersistentBaseEntity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static void BuildMetadata(XPMetadataBuilder<NonPersistentEntity> builder)
        {
        }

        public NonPersistentEntity(Session session) : base(session)
        {

        }

        /// <summary>
        /// Key, Persistent and Size describe the key's shape in XPO metadata even though the class
        /// is marked NonPersistent; the setter is private, so only this class assigns it.
        /// </summary>
        [XmlIgnore]
        [Key]
        [Persistent(nameof(Identity))]
        [Size(32)]
        public string Identity
        {
            get { return identity; }
            private set { SetPropertyValue(nameof(Identity), ref identity, value); }
        }

        public override string GetIdentity()
        {
            return Identity;
        }

        public override void AfterConstruction()
        {
            if (string.IsNullOrEmpty(identity))
            {
                identity = Guid.NewGuid().ToString("N");
            }

            Default();

            base.AfterConstruction();
        }

        private string identity;


        protected virtual void Default()
        {
        }
    }
}
