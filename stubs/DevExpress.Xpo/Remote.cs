// Stands in for DevExpress XPO: serving a data store or an object layer over WCF. Statements and
// results cross the wire as XML text, so the contracts carry only strings and numbers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.DB
{
    [DataContract]
    public class OperationResult<T>
    {
        public OperationResult() { }
        public OperationResult(T result) { Result = result; }

        [DataMember]
        public T Result { get; set; }
    }

    /// <summary>A data store whose service side may keep a cache.</summary>
    public interface ICachedDataStore : IDataStore { }

    [ServiceContract]
    public interface ICachedDataStoreWarpService
    {
        [OperationContract]
        string SelectData(string selects);

        [OperationContract]
        int ModifyData(string dmlStatements);
    }

    [ServiceContract]
    public interface ISerializableObjectLayerService
    {
        [OperationContract]
        string SelectData(string selects);

        [OperationContract]
        int ModifyData(string dmlStatements);
    }

    /// <summary>Passes every statement to the nested store.</summary>
    public class DataCacheRoot : ICachedDataStore
    {
        public DataCacheRoot(IDataStore nested) { Nested = nested; }

        protected IDataStore Nested { get; }

        /// <summary>The store behind any cache roots.</summary>
        internal static IDataStore Innermost(IDataStore store) => store is DataCacheRoot root ? Innermost(root.Nested) : store;
        public DataCacheConfiguration Configuration { get; private set; }
        public AutoCreateOption AutoCreateOption => Nested.AutoCreateOption;

        public void Configure(DataCacheConfiguration configuration) => Configuration = configuration;
        public virtual SelectedData SelectData(params SelectStatement[] selects) => Nested.SelectData(selects);
        public virtual ModificationResult ModifyData(params ModificationStatement[] dmlStatements) => Nested.ModifyData(dmlStatements);
    }

    /// <summary>Service side of a cached data store: runs the statements a client sends on the store.</summary>
    public abstract class CachedDataStoreService : ICachedDataStoreWarpService
    {
        private readonly ICachedDataStore store;

        protected CachedDataStoreService(ICachedDataStore store) { this.store = store; }

        public virtual string SelectData(string selects) => Wire.Write(store.SelectData(Wire.ReadStatements<SelectStatement>(selects)));
        public virtual int ModifyData(string dmlStatements) => store.ModifyData(Wire.ReadStatements<ModificationStatement>(dmlStatements)).RowsAffected;
        protected OperationResult<T> Execute<T>(Func<T> func) => new OperationResult<T>(func());
    }

    /// <summary>Client side of a cached data store: a store that forwards each statement through the channel.</summary>
    public class CachedDataStoreClient : ICachedDataStore
    {
        private readonly ICachedDataStoreWarpService channel;

        public CachedDataStoreClient(ICachedDataStoreWarpService channel) { this.channel = channel; }

        public AutoCreateOption AutoCreateOption => AutoCreateOption.SchemaAlreadyExists;
        public SelectedData SelectData(params SelectStatement[] selects) => Wire.ReadData(channel.SelectData(Wire.Write(selects)));
        public ModificationResult ModifyData(params ModificationStatement[] dmlStatements) => new ModificationResult(channel.ModifyData(Wire.Write(dmlStatements)));
    }
}

namespace DevExpress.Xpo.DB.Helpers
{
    public enum DataCacheConfigurationCaching { All, InList }

    public class DataCacheConfiguration
    {
        public DataCacheConfiguration(DataCacheConfigurationCaching caching) { Caching = caching; }
        public DataCacheConfigurationCaching Caching { get; }
    }
}

namespace DevExpress.Xpo.Helpers
{
    /// <summary>An object layer served over a channel; same operations as ISerializableObjectLayerService.</summary>
    public interface ISerializableObjectLayer
    {
        string SelectData(string selects);
        int ModifyData(string dmlStatements);
    }

    public interface ISerializableObjectLayerEx { }

    public interface ISerializableObjectLayerProvider
    {
        ISerializableObjectLayer ObjectLayer { get; }
    }
}

namespace DevExpress.Xpo
{
    /// <summary>
    /// Server side: answers a client's selects from the data layer of the given session and commits its
    /// changes as that session's objects, so their save and delete hooks run on the server.
    /// </summary>
    public class SerializableObjectLayer : ISerializableObjectLayer
    {
        private readonly Session session;
        private readonly bool allowModifications;

        public SerializableObjectLayer(Session session, bool allowModifications)
        {
            this.session = session;
            this.allowModifications = allowModifications;
        }

        public string SelectData(string selects) => Wire.Write(session.SelectData(Wire.ReadStatements<SelectStatement>(selects)));

        public int ModifyData(string dmlStatements)
        {
            if (!allowModifications) throw new InvalidOperationException("This object layer does not take changes.");
            var statements = Wire.ReadStatements<ModificationStatement>(dmlStatements);
            session.BeginTransaction();
            session.ReadChanges(statements);
            session.CommitTransaction();
            return statements.Length;
        }
    }

    /// <summary>Service base: each operation runs on the provider's object layer of that moment.</summary>
    public abstract class SerializableObjectLayerService : ISerializableObjectLayerService
    {
        private readonly ISerializableObjectLayerProvider provider;

        protected SerializableObjectLayerService(ISerializableObjectLayerProvider provider) { this.provider = provider; }

        public virtual string SelectData(string selects) => provider.ObjectLayer.SelectData(selects);
        public virtual int ModifyData(string dmlStatements) => provider.ObjectLayer.ModifyData(dmlStatements);
        protected OperationResult<T> Execute<T>(Func<T> func) => new OperationResult<T>(func());
    }

    /// <summary>Gets a fresh object layer for every operation.</summary>
    public abstract class SerializableObjectLayerProxyBase : ISerializableObjectLayerProvider, ISerializableObjectLayer
    {
        protected abstract SerializableObjectLayer GetObjectLayer();

        public ISerializableObjectLayer ObjectLayer => this;
        public string SelectData(string selects) => GetObjectLayer().SelectData(selects);
        public int ModifyData(string dmlStatements) => GetObjectLayer().ModifyData(dmlStatements);
    }

    /// <summary>Client side: an object layer for sessions whose statements go through a serializable layer.</summary>
    public class SerializableObjectLayerClient : IObjectLayer
    {
        private readonly ISerializableObjectLayer layer;

        public SerializableObjectLayerClient(ISerializableObjectLayer layer) : this(layer, XpoDefault.GetDictionary()) { }

        public SerializableObjectLayerClient(ISerializableObjectLayer layer, XPDictionary dictionary)
        {
            this.layer = layer;
            Dictionary = dictionary;
        }

        public XPDictionary Dictionary { get; }
        public SelectedData SelectData(params SelectStatement[] selects) => Wire.ReadData(layer.SelectData(Wire.Write(selects)));
        public ModificationResult ModifyData(params ModificationStatement[] dmlStatements) => new ModificationResult(layer.ModifyData(Wire.Write(dmlStatements)));
    }

    /// <summary>XML form of values, criteria, statements and results.</summary>
    internal static class Wire
    {
        public static XElement Value(string name, object v)
        {
            var e = new XElement(name);
            if (v == null) return e;
            var type = v.GetType();
            e.SetAttributeValue("t", type.Assembly == typeof(object).Assembly ? type.FullName : type.AssemblyQualifiedName);
            e.Value = v is byte[] bytes ? Convert.ToBase64String(bytes)
                : v is DateTime d ? XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind)
                : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            return e;
        }

        public static object ReadValue(XElement e)
        {
            var typeName = (string)e.Attribute("t");
            if (typeName == null) return null;
            var type = Type.GetType(typeName, true);
            return type == typeof(byte[]) ? Convert.FromBase64String(e.Value)
                : type == typeof(DateTime) ? XmlConvert.ToDateTime(e.Value, XmlDateTimeSerializationMode.RoundtripKind)
                : StorageValues.ChangeType(e.Value, type);
        }

        public static XElement Criteria(CriteriaOperator op)
        {
            switch (op)
            {
                case null: return new XElement("N");
                case QueryOperand q: return new XElement("Q", new XAttribute("c", q.ColumnName), new XAttribute("a", q.NodeAlias ?? string.Empty));
                case OperandProperty p: return new XElement("P", new XAttribute("n", p.PropertyName));
                case OperandValue v: return Value("V", v.Value);
                case BinaryOperator b: return new XElement("B", new XAttribute("o", b.OperatorType), Criteria(b.LeftOperand), Criteria(b.RightOperand));
                case GroupOperator g: return new XElement("G", new XAttribute("o", g.OperatorType), g.Operands.Select(Criteria));
                case UnaryOperator u: return new XElement("U", new XAttribute("o", u.OperatorType), Criteria(u.Operand));
                case InOperator i: return new XElement("I", Criteria(i.LeftOperand), i.Operands.Select(Criteria));
                case FunctionOperator f: return new XElement("F", new XAttribute("o", f.OperatorType), f.Operands.Select(Criteria));
                default: throw new NotSupportedException($"'{op.GetType().Name}' cannot be sent.");
            }
        }

        private static T Enum<T>(XElement e) => (T)System.Enum.Parse(typeof(T), (string)e.Attribute("o"));

        public static CriteriaOperator ReadCriteria(XElement e)
        {
            var operands = e.Elements().Select(ReadCriteria).ToArray();
            switch (e.Name.LocalName)
            {
                case "N": return null;
                case "Q": return new QueryOperand((string)e.Attribute("c"), (string)e.Attribute("a"));
                case "P": return new OperandProperty((string)e.Attribute("n"));
                case "V": return new OperandValue(ReadValue(e));
                case "B": return new BinaryOperator(operands[0], operands[1], Enum<BinaryOperatorType>(e));
                case "G": return new GroupOperator(Enum<GroupOperatorType>(e), operands);
                case "U": return new UnaryOperator(Enum<UnaryOperatorType>(e), operands[0]);
                case "I": return new InOperator(operands[0], operands.Skip(1).ToArray());
                default: return new FunctionOperator(Enum<FunctionOperatorType>(e), operands);
            }
        }

        public static string Write(IEnumerable<BaseStatement> statements) =>
            new XElement("S", statements.Select(s => new XElement(s.GetType().Name,
                new XAttribute("table", s.Table.Name), new XAttribute("alias", s.Alias ?? string.Empty),
                new XElement("C", Criteria(s.Condition)), new XElement("O", s.Operands.Select(Criteria)),
                s is ModificationStatement m ? new XElement("R", m.Parameters.Select(p => Value("V", p.Value))) : null)))
            .ToString(SaveOptions.DisableFormatting);

        public static T[] ReadStatements<T>(string text) where T : BaseStatement =>
            XElement.Parse(text).Elements().Select(e =>
            {
                var table = new DBTable((string)e.Attribute("table"));
                var alias = (string)e.Attribute("alias");
                var none = new string[0];
                BaseStatement s;
                switch (e.Name.LocalName)
                {
                    case nameof(SelectStatement): s = new SelectStatement(table, alias); break;
                    case nameof(InsertStatement): s = new InsertStatement(table, alias, none, none); break;
                    case nameof(UpdateStatement): s = new UpdateStatement(table, alias, none, none, null); break;
                    default: s = new DeleteStatement(table, alias, null); break;
                }
                s.Condition = ReadCriteria(e.Element("C").Elements().First());
                s.Operands.AddRange(e.Element("O").Elements().Select(ReadCriteria));
                if (s is ModificationStatement m) m.Parameters.AddRange(e.Element("R").Elements().Select(v => new OperandValue(ReadValue(v))));
                return (T)s;
            }).ToArray();

        public static string Write(SelectedData data) =>
            new XElement("D", data.ResultSet.Select(r => new XElement("T", r.Rows.Select(row => new XElement("W", row.Values.Select(v => Value("V", v)))))))
            .ToString(SaveOptions.DisableFormatting);

        public static SelectedData ReadData(string text) =>
            new SelectedData(XElement.Parse(text).Elements().Select(t => new SelectStatementResult(
                t.Elements().Select(w => new SelectStatementResultRow(w.Elements().Select(ReadValue).ToArray())).ToArray())).ToArray());
    }
}
