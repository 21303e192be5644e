/*
 * Persistent record of one export message, stored in the ExportMessage table. It holds the message
 * number, the worker type name, the entry point object type and identity, the created and finished
 * timestamps, a status and an error text. Every value except Status is nullable or a string, so a
 * fresh record may leave any of them empty.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DB.Enumerations;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.DB
{
    [Persistent("ExportMessage")]
    public class ExportMessage : DBEntity
    {
        public ExportMessage(Session session) : base(session)
        {
        }

        /// <summary>
        /// The setter is private, so outside code can read the number but cannot assign it.
        /// </summary>
        private Int32? messageNo;
        [Persistent("MessageNo")]
        public Int32? MessageNo
        {
            get
            {
                return messageNo;
            }
            private set
            {
                SetPropertyValue(nameof(MessageNo), ref messageNo, value);
            }
        }

        /// <summary>
        /// Limited to 254 characters by the Size attribute.
        /// </summary>
        private string workerTypeName;
        [Persistent("WorkerTypeName")]
        [Size(254)]
        public string WorkerTypeName
        {
            get
            {
                return workerTypeName;
            }
            set
            {
                SetPropertyValue(nameof(WorkerTypeName), ref workerTypeName, value);
            }
        }

        /// <summary>
        /// As with MessageNo, the setter is private.
        /// </summary>
        private Int32? entryPointObjectType;
        [Persistent("EntryPointObjectType")]
        public Int32? EntryPointObjectType
        {
            get
            {
                return entryPointObjectType;
            }
            private set
            {
                SetPropertyValue(nameof(EntryPointObjectType), ref entryPointObjectType, value);
            }
        }

        /// <summary>
        /// Stored with a 32-character limit.
        /// </summary>
        private string entryPointIdentity;
        [Persistent("EntryPointIdentity")]
        [Size(32)]
        public string EntryPointIdentity
        {
            get
            {
                return entryPointIdentity;
            }
            set
            {
                SetPropertyValue(nameof(EntryPointIdentity), ref entryPointIdentity, value);
            }
        }

        /// <summary>
        /// The property is named CheckInDate but is stored in the "Created" column.
        /// </summary>
        private DateTime? created;
        [Persistent("Created")]
        public DateTime? CheckInDate
        {
            get
            {
                return created;
            }
            set
            {
                SetPropertyValue(nameof(CheckInDate), ref created, value);
            }
        }

        /// <summary>
        /// Null until a finish time is assigned. Together with CheckInDate, it brackets the
        /// processing of the message.
        /// </summary>
        private DateTime? finished;
        [Persistent("Finished")]
        public DateTime? Finished
        {
            get
            {
                return finished;
            }
            set
            {
                SetPropertyValue(nameof(Finished), ref finished, value);
            }
        }

        /// <summary>
        /// Stored as the ExportMessageStatus enum value; a new record starts at the enum's default.
        /// </summary>
        private ExportMessageStatus status;
        [Persistent("Status")]
        public ExportMessageStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                SetPropertyValue(nameof(Status), ref status, value);
            }
        }

        /// <summary>
        /// The C# field and the column are both named error, but the public property is ErrorText.
        /// Code that builds criteria by property name must use ErrorText.
        /// </summary>
        private string error;
        [Persistent("Error")]
        public string ErrorText
        {
            get
            {
                return error;
            }
            set
            {
                SetPropertyValue(nameof(ErrorText), ref error, value);
            }
        }
    }
}
