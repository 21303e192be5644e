/*
 * Abstract base for modules stored in table PFMODULE. It holds a caption, user key, root path,
 * body text and the Context and Category enums. The Classification classes derive from it, share
 * its table and set defaults for these properties.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.PF
{

    /// <summary>
    /// Basisklasse für Module
    /// </summary>
    /// <remarks>
    /// Module werden in verschiedenen Kontexten verwendet (KV-Daten, Kartei,...) und dienen der Klassifikation
    /// von Eintragungen in der Praxis ... obwohl technisch identisch ... deshalb eine zentrale Klasse speziell dafür
    /// Achtung ... darauf achten, dass Enums beim neurechnen des SQL Rules definiert werden
    /// </remarks>
    [Persistent("PFMODULE"),
    DBObjectType(ClassID = "71")]
    public abstract class _Module : DB.DBEntity
    {
        #region Private Properties

        private string caption = null;
        private string userKey = null;
        private string rootPath = null;
        private string body = null;
        /// <summary>
        /// Non-nullable enum fields, so a new module starts with each enum's zero value until a
        /// setter changes it.
        /// </summary>
        private Enumerations.Context context;
        private Enumerations.Category category;
        #endregion

        #region ctor

        public _Module(Session session) : base(session) { }

        #endregion

        #region Public Properties

        /// <summary>
        /// Column sizes bound the values: Caption and RootPath take at most 50 characters, and
        /// UserKey at most 10.
        /// </summary>
        [Persistent("Caption"), Size(50)]
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                SetPropertyValue(nameof(Caption), ref caption, value);
            }
        }

        [Persistent("UserKey"), Size(10)]
        public string UserKey
        {
            get
            {
                return userKey;
            }
            set
            {
                SetPropertyValue(nameof(UserKey), ref userKey, value);
            }
        }

        [Persistent("RootPath"), Size(50)]
        public string RootPath
        {
            get
            {
                return rootPath;
            }
            set
            {
                SetPropertyValue(nameof(RootPath), ref rootPath, value);
            }
        }

        [Persistent("Body")]
        public string Body
        {
            get
            {
                return body;
            }
            set
            {
                SetPropertyValue(nameof(Body), ref body, value);
            }
        }

        /// <summary>
        /// Stored as a string through EnumStringValueConverter in a column of at most 8 characters.
        /// The string the converter produces for each Context value must therefore fit in 8
        /// characters.
        /// </summary>
        [Persistent("Context"), ValueConverter(typeof(EnumStringValueConverter<Enumerations.Context>)), Size(8)]
        public Enumerations.Context Context
        {
            get
            {
                return context;
            }
            set
            {
                SetPropertyValue(nameof(Context), ref context, value);
            }
        }

        /// <summary>
        /// Uses the same string conversion and 8-character limit as Context, applied to the
        /// Category enum.
        /// </summary>
        [Persistent("Category"), ValueConverter(typeof(EnumStringValueConverter<Enumerations.Category>)), Size(8)]
        public Enumerations.Category Category
        {
            get
            {
                return category;
            }
            set
            {
                SetPropertyValue(nameof(Category), ref category, value);
            }
        }


        /// <summary>
        /// Not stored. Each read returns the current local date and time, so two reads can differ.
        /// </summary>
        [NonPersistent()]
        public DateTime Today
        {
            get
            {
                return DateTime.Now;
            }
        }
        #endregion
    }
}
