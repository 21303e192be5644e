/*
 * Obsolete XPO entity for the UploadDocuments table, kept only so older data can still be read. It
 * stores an uploaded document's caption, extension, parent marker, status and type enums and byte
 * size, and builds a file name from the object's identity and extension.
 */
using sytevel.Core.bl.XPO.TZalravia.DB.Enumerations;
using sytevel.Common.Core.Xpo;
using DevExpress.Xpo;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.DB {

    [Obsolete("Do not use this Object. Only for Backwardcompatibility available.")]
    [Persistent("UploadDocuments")]
    public class UploadDocument : DBEntity {
        public UploadDocument(Session session) : base(session) { }


        private string caption;
        [Persistent("Caption"), Size(60)]
        public string Caption {
            get {
                return caption;
            }
            set {
                SetPropertyValue("Caption", ref caption, value);
            }
        }

        private string extension;
        [Persistent("Extension"), Size(255)]
        public string Extension {
            get {
                return extension;
            }
            set {
                SetPropertyValue("Extension", ref extension, value);
            }
        }

        /// <summary>
        /// Size(12) is exactly the length of PARENT_FILESYSTEM, so that marker fits the column with
        /// nothing to spare.
        /// </summary>
        private string parent;
        [Persistent("Parent"), Size(12)]
        public String Parent {
            get {
                return parent;
            }
            set {
                SetPropertyValue("Parent", ref parent, value);
            }
        }

        private DocumentStatus documentStatus;
        [Persistent("DocumentStatus")]
        public DocumentStatus DocumentStatus {
            get {
                return documentStatus;
            }
            set {
                SetPropertyValue("DocumentStatus", ref documentStatus, value);
            }
        }

        private DocumentType documentType;
        [Persistent("DocumentType")]
        public DocumentType DocumentType {
            get {
                return documentType;
            }
            set {
                SetPropertyValue("DocumentType", ref documentType, value);
            }
        }

        private DocumentFileStatus documentFileStatus;
        [Persistent("DocumentFileStatus")]
        public DocumentFileStatus DocumentFileStatus {
            get {
                return documentFileStatus;
            }
            set {
                SetPropertyValue("DocumentFileStatus", ref documentFileStatus, value);
            }
        }

        /// <summary>
        /// The size is stored as a nullable double, so a row may have no size value.
        /// </summary>
        private double? documentBytes;
        [Persistent("DocumentBytes")]
        public double? DocumentBytes {
            get {
                return documentBytes;
            }
            set {
                SetPropertyValue("DocumentBytes", ref documentBytes, value);
            }
        }

        /// <summary>
        /// Identity and Extension are joined with no separator, so Extension must carry its own
        /// dot. For example, identity 42 with ".pdf" gives "42.pdf".
        /// </summary>
        [NonPersistent]
        public string File => string.Format("{0}{1}", this.Identity, this.Extension);

        /// <summary>
        /// Twelve characters long, matching the Size(12) limit of Parent.
        /// </summary>
        public const string PARENT_FILESYSTEM = "{FILESYSTEM}";
    }

}
