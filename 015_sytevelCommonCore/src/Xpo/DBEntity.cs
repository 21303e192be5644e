/*
 * Abstract stored entity whose primary key is a 32-character string, filled from a new GUID in
 * AfterConstruction when it is null or empty. The key cannot be set from outside because its
 * setter is private. Subclasses put their starting values into Default, which runs after the key
 * exists and before XPBaseEntity's construction step validates the object.
 */
using DevExpress.Xpo;

using NLog;

using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Core.Xpo.Enumerations;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Data.Enumerations;

using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace sytevel.Common.Core.Xpo
{
    [NonPersistent]
    public abstract class DBEntity : XPBaseEntity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static void BuildMetadata(XPMetadataBuilder<DBEntity> builder)
        {
            builder.Property(x => x.Identity).Required(false, x => $"Das Objekt '{x.Identity}' vom Typ '{x.GetType()}' hat keine gültige Identität.");
        }

        public DBEntity(Session session) : base(session)
        {
            // Sets the option on the shared Session, so every object in that session runs without
            // XPO optimistic locking, not only this one.
            Session.LockingOption = LockingOption.None;
        }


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

        /// <summary>
        /// The GUID "N" format gives exactly 32 hex digits with no hyphens, which matches Size(32).
        /// An identity that is already present is kept.
        /// </summary>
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
