// Stand-in for Advantage.Data.Provider.AdsParameter and its collection: a named value bound to a
// ":name" marker of the statement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Advantage.Data.Provider
{
    public class AdsParameter : DbParameter
    {
        public AdsParameter()
        {
        }

        public AdsParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public override DbType DbType { get; set; } = DbType.Object;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; } = true;
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.Object;
        }
    }

    public class AdsParameterCollection : DbParameterCollection
    {
        private readonly List<AdsParameter> items = new List<AdsParameter>();

        public override int Count => items.Count;
        public override object SyncRoot => ((ICollection)items).SyncRoot;

        public AdsParameter Add(AdsParameter parameter)
        {
            items.Add(parameter);
            return parameter;
        }

        public override int Add(object value)
        {
            items.Add((AdsParameter)value);
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
            {
                Add(value);
            }
        }

        public override void Clear() => items.Clear();
        public override bool Contains(object value) => items.Contains(value as AdsParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => items.GetEnumerator();
        public override int IndexOf(object value) => items.IndexOf(value as AdsParameter);
        public override int IndexOf(string parameterName) => items.FindIndex(p => Normalize(p.ParameterName) == Normalize(parameterName));
        public override void Insert(int index, object value) => items.Insert(index, (AdsParameter)value);
        public override void Remove(object value) => items.Remove(value as AdsParameter);
        public override void RemoveAt(int index) => items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => items[index];
        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => items[index] = (AdsParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = (AdsParameter)value;

        /// <summary>The marker name as written in the statement (":name").</summary>
        internal static string Normalize(string name)
        {
            name = (name ?? string.Empty).Trim();
            return name.StartsWith(":") ? name.ToUpperInvariant() : ":" + name.ToUpperInvariant();
        }
    }
}
