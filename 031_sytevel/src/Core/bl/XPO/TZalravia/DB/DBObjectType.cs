using DevExpress.Xpo;
using sytevel.Common.Core;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DB
{
    [Persistent("_XPObjectType")]
    public class DBObjectType : DBLiteEntity
    {

        private int oid;
        private string typeName;
        private string assemblyName;
        private string typeClassID;
        private string tableName;

        public DBObjectType(Session session)
            : base(session)
        {
        }

        /// <summary>
        ///  number have to be unique in acative application deployment 
        /// </summary>
        [Persistent("OID")]
        public int OID
        {
            get
            {
                return oid;
            }

            set
            {
                base.SetPropertyValue<int>("OID", ref oid, value);
            }
        }

        [Persistent("TypeName")]
        [Size(254)]
        public string TypeName
        {
            get
            {
                return typeName;
            }

            set
            {
                base.SetPropertyValue<string>("TypeName", ref typeName, value);
            }
        }

        [Persistent("AssemblyName")]
        [Size(254)]
        public string AssemblyName
        {
            get
            {
                return assemblyName;
            }

            set
            {
                base.SetPropertyValue<string>("AssemblyName", ref assemblyName, value);
            }
        }

        /// <summary>
        /// stable identifier of objecttype; have to be unique in whole universe and stable 
        /// </summary>
        [Persistent("ClassID")]
        [Size(8)]
        public string TypeClassID
        {
            get
            {
                return typeClassID;
            }

            set
            {
                base.SetPropertyValue<string>("TypeClassID", ref typeClassID, value);
            }
        }

        /// <summary>
        /// Filled from the Persistent mapping of the entity type and used only to find the table
        /// whose rows are stamped with OID.
        /// </summary>
        [NonPersistent()]
        public string TableName
        {
            get
            {
                return tableName;
            }

            set
            {
                base.SetPropertyValue<string>("TableName", ref tableName, value);
            }
        }

    }

}
