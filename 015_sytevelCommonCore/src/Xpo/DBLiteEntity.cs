/*
 * Abstract stored entity on XPLiteEntity with the same 32-character GUID key as DBEntity, but it
 * leaves the session's locking option alone. The constructor assigns a key, and AfterConstruction
 * fills one in only if it is still null. It then runs the Default hook for subclass starting
 * values before the base construction step.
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
    public abstract class DBLiteEntity : XPLiteEntity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static void BuildMetadata(XPMetadataBuilder<DBLiteEntity> builder)
        {
            // Declares Identity as required for validation, with a message that names the object's
            // identity and its runtime type.
            builder.Property(x => x.Identity).Required(false, x => $"Das Objekt '{x.Identity}' vom Typ '{x.GetType()}' hat keine gültige Identität.");
        }

        public DBLiteEntity(Session session) : base(session)
        {
            identity = Guid.NewGuid().ToString("N");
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

        protected override string GetIdentity()
        {
            return Identity;
        }


        public override void AfterConstruction()
        {
            // Tests for null only, unlike DBEntity, which also replaces an empty string; an empty
            // identity stays empty here.
            if (identity is null)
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
