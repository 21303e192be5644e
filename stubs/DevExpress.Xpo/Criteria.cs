// Stands in for DevExpress XPO (DevExpress.Data.Filtering): criteria operators, the parser for
// criteria strings with ? parameters, their text form, and evaluation against objects (paths
// through references) or store rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
        private static readonly Dictionary<string, ICustomFunctionOperator> customFunctions =
            new Dictionary<string, ICustomFunctionOperator>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Parses criteria text; each ? takes the next parameter.</summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters) =>
            new CriteriaParser(criteria, parameters ?? new object[] { null }).ParseAll();

        public static void RegisterCustomFunction(ICustomFunctionOperator customFunction)
        {
            lock (customFunctions) customFunctions[customFunction.Name] = customFunction;
        }

        public static ICustomFunctionOperator GetCustomFunction(string functionName)
        {
            lock (customFunctions) return customFunctions.TryGetValue(functionName, out var f) ? f : null;
        }

        /// <summary>The registered function whose LINQ stand-in method is the given one.</summary>
        internal static ICustomFunctionOperator GetCustomFunction(MethodInfo method)
        {
            lock (customFunctions)
                return customFunctions.Values.FirstOrDefault(f => f is ICustomFunctionOperatorQueryable q && q.GetMethodInfo() == method);
        }

        /// <summary>Text that Parse reads back to the same criteria.</summary>
        public override string ToString() => CriteriaWriter.Write(this);
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue(object value) { Value = value; }
        public object Value { get; set; }
    }

    public class CriteriaOperatorCollection : List<CriteriaOperator> { }

    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Plus, Minus, Multiply, Divide, Modulo }

    public class BinaryOperator : CriteriaOperator
    {

        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
            OperatorType = type;
        }

        public BinaryOperator(string propertyName, object value, BinaryOperatorType type = BinaryOperatorType.Equal)
            : this(new OperandProperty(propertyName), new OperandValue(value), type) { }

        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }
    }

    public enum GroupOperatorType { And, Or }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator() { }
        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands) { }

        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            OperatorType = type;
            Operands.AddRange(operands.Where(o => !ReferenceEquals(o, null)));
        }

        public GroupOperatorType OperatorType { get; set; }
        public CriteriaOperatorCollection Operands { get; } = new CriteriaOperatorCollection();
    }

    public enum UnaryOperatorType { Not, IsNull, Minus }

    public class UnaryOperator : CriteriaOperator
    {

        public UnaryOperator(UnaryOperatorType operatorType, CriteriaOperator operand)
        {
            OperatorType = operatorType;
            Operand = operand;
        }

        public UnaryOperator(UnaryOperatorType operatorType, string propertyName) : this(operatorType, new OperandProperty(propertyName)) { }

        public UnaryOperatorType OperatorType { get; set; }
        public CriteriaOperator Operand { get; set; }
    }

    public class InOperator : CriteriaOperator
    {

        public InOperator(CriteriaOperator leftOperand, params CriteriaOperator[] operands)
        {
            LeftOperand = leftOperand;
            Operands.AddRange(operands);
        }

        public InOperator(string propertyName, IEnumerable values)
            : this(new OperandProperty(propertyName), values.Cast<object>().Select(v => (CriteriaOperator)new OperandValue(v)).ToArray()) { }

        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperatorCollection Operands { get; } = new CriteriaOperatorCollection();
    }

    public enum FunctionOperatorType { Custom, Iif, IsNull, IsNullOrEmpty, Trim, Len, Upper, Lower, Contains, StartsWith, EndsWith }

    /// <summary>A function call; for Custom the first operand holds the function name.</summary>
    public class FunctionOperator : CriteriaOperator
    {

        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands)
        {
            OperatorType = type;
            Operands.AddRange(operands);
        }

        public FunctionOperator(string customFunctionName, params CriteriaOperator[] operands)
            : this(FunctionOperatorType.Custom, new CriteriaOperator[] { new OperandValue(customFunctionName) }.Concat(operands).ToArray()) { }

        public FunctionOperatorType OperatorType { get; set; }
        public CriteriaOperatorCollection Operands { get; } = new CriteriaOperatorCollection();
    }

    public interface ICustomFunctionOperator
    {
        string Name { get; }
        object Evaluate(params object[] operands);
        Type ResultType(params Type[] operands);
    }

    /// <summary>A custom function a SQL data store formats into its own query text.</summary>
    public interface ICustomFunctionOperatorFormattable : ICustomFunctionOperator
    {
        string Format(Type providerType, params string[] operands);
    }

    /// <summary>Writes criteria as text that CriteriaParser reads back.</summary>
    internal static class CriteriaWriter
    {
        /// <summary>The symbols of the binary operators, by BinaryOperatorType (also the SQL ones).</summary>
        internal static readonly string[] BinaryTokens = { "=", "<>", ">", "<", "<=", ">=", "+", "-", "*", "/", "%" };

        public static string Write(CriteriaOperator op)
        {
            switch (op)
            {
                case null: return string.Empty;
                case QueryOperand q: return $"{q.NodeAlias}.[{q.ColumnName}]";
                case OperandProperty p: return $"[{p.PropertyName}]";
                case OperandValue v: return WriteValue(v.Value);
                case BinaryOperator b: return $"{Write(b.LeftOperand)} {BinaryTokens[(int)b.OperatorType]} {Write(b.RightOperand)}";
                case GroupOperator g:
                    return "(" + string.Join(g.OperatorType == GroupOperatorType.And ? " And " : " Or ", g.Operands.Select(Write)) + ")";
                case UnaryOperator u:
                    return u.OperatorType == UnaryOperatorType.Not ? $"Not ({Write(u.Operand)})"
                        : u.OperatorType == UnaryOperatorType.IsNull ? $"({Write(u.Operand)}) Is Null" : $"-({Write(u.Operand)})";
                case InOperator i: return $"{Write(i.LeftOperand)} In ({string.Join(", ", i.Operands.Select(Write))})";
                case FunctionOperator f:
                    return f.OperatorType == FunctionOperatorType.Custom
                        ? $"{(f.Operands[0] as OperandValue)?.Value}({string.Join(", ", f.Operands.Skip(1).Select(Write))})"
                        : $"{f.OperatorType}({string.Join(", ", f.Operands.Select(Write))})";
                default: return op.GetType().Name;
            }
        }

        private static string WriteValue(object value)
        {
            switch (value)
            {
                case null: return "null";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case char c: return "'" + (c == '\'' ? "''" : c.ToString()) + "'";
                case bool b: return b ? "True" : "False";
                case DateTime d: return "#" + d.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture) + "#";
                case Guid g: return "{" + g + "}";
                case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case decimal m: return m.ToString(CultureInfo.InvariantCulture) + "m";
                case IXPSimpleObject o: return WriteValue(o.Session.GetKeyValue(o));
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }
    }

    /// <summary>Reads criteria text: comparisons, And/Or/Not, Is Null, In, arithmetic and function calls.</summary>
    internal sealed class CriteriaParser
    {
        private readonly string text;
        private readonly object[] parameters;
        private int pos;
        private int parameterIndex;

        public CriteriaParser(string text, object[] parameters)
        {
            this.text = text ?? string.Empty;
            this.parameters = parameters;
        }

        public CriteriaOperator ParseAll()
        {
            SkipBlanks();
            if (pos >= text.Length) return null;
            var result = ParseOr();
            SkipBlanks();
            if (pos < text.Length) throw Error("unexpected text");
            return result;
        }

        private Exception Error(string message) => new CriteriaParserException($"{message} at position {pos} in '{text}'");

        private void SkipBlanks()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }

        /// <summary>Consumes a symbol or a keyword (a keyword must end at a non-letter).</summary>
        private bool Accept(string token)
        {
            SkipBlanks();
            if (string.Compare(text, pos, token, 0, token.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
            int end = pos + token.Length;
            if (char.IsLetter(token[0]) && end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_')) return false;
            pos = end;
            return true;
        }

        private void Expect(string token)
        {
            if (!Accept(token)) throw Error($"'{token}' expected");
        }

        private CriteriaOperator ParseOr()
        {
            var left = ParseAnd();
            if (!(Accept("Or") || Accept("||"))) return left;
            var group = new GroupOperator(GroupOperatorType.Or, left);
            do group.Operands.Add(ParseAnd()); while (Accept("Or") || Accept("||"));
            return group;
        }

        private CriteriaOperator ParseAnd()
        {
            var left = ParseNot();
            if (!(Accept("And") || Accept("&&"))) return left;
            var group = new GroupOperator(GroupOperatorType.And, left);
            do group.Operands.Add(ParseNot()); while (Accept("And") || Accept("&&"));
            return group;
        }

        private CriteriaOperator ParseNot()
        {
            SkipBlanks();
            if (Accept("Not") || (pos + 1 < text.Length && text[pos] == '!' && text[pos + 1] != '=' && Accept("!")))
                return new UnaryOperator(UnaryOperatorType.Not, ParseNot());
            return ParseComparison();
        }

        private CriteriaOperator ParseComparison()
        {
            var left = ParseAdditive();
            if (Accept("Is"))
            {
                bool not = Accept("Not");
                Expect("Null");
                var isNull = new UnaryOperator(UnaryOperatorType.IsNull, left);
                return not ? new UnaryOperator(UnaryOperatorType.Not, isNull) : (CriteriaOperator)isNull;
            }
            int save = pos;
            bool notIn = Accept("Not");
            if (Accept("In"))
            {
                Expect("(");
                var inOp = new InOperator(left);
                if (!Accept(")"))
                {
                    do inOp.Operands.Add(ParseAdditive()); while (Accept(","));
                    Expect(")");
                }
                return notIn ? new UnaryOperator(UnaryOperatorType.Not, inOp) : (CriteriaOperator)inOp;
            }
            pos = save;
            string[] tokens = { "==", "!=", "<>", "<=", ">=", "=", "<", ">" };
            BinaryOperatorType[] types =
            {
                BinaryOperatorType.Equal, BinaryOperatorType.NotEqual, BinaryOperatorType.NotEqual, BinaryOperatorType.LessOrEqual,
                BinaryOperatorType.GreaterOrEqual, BinaryOperatorType.Equal, BinaryOperatorType.Less, BinaryOperatorType.Greater,
            };
            for (int i = 0; i < tokens.Length; i++)
                if (Accept(tokens[i])) return new BinaryOperator(left, ParseAdditive(), types[i]);
            return left;
        }

        private CriteriaOperator ParseAdditive()
        {
            var left = ParseMultiplicative();
            for (; ; )
            {
                if (Accept("+")) left = new BinaryOperator(left, ParseMultiplicative(), BinaryOperatorType.Plus);
                else if (Accept("-")) left = new BinaryOperator(left, ParseMultiplicative(), BinaryOperatorType.Minus);
                else return left;
            }
        }

        private CriteriaOperator ParseMultiplicative()
        {
            var left = ParseUnary();
            for (; ; )
            {
                if (Accept("*")) left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Multiply);
                else if (Accept("/")) left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Divide);
                else if (Accept("%")) left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Modulo);
                else return left;
            }
        }

        private CriteriaOperator ParseUnary()
        {
            if (Accept("-"))
            {
                var operand = ParseUnary();
                return operand is OperandValue v && v.Value is IConvertible && !(v.Value is string)
                    ? new OperandValue(CriteriaEvaluator.Arithmetic(0, v.Value, BinaryOperatorType.Minus))
                    : (CriteriaOperator)new UnaryOperator(UnaryOperatorType.Minus, operand);
            }
            return ParsePrimary();
        }

        private CriteriaOperator ParsePrimary()
        {
            SkipBlanks();
            if (pos >= text.Length) throw Error("operand expected");
            char c = text[pos];
            if (c == '(')
            {
                pos++;
                var inner = ParseOr();
                Expect(")");
                return inner;
            }
            if (c == '?')
            {
                pos++;
                if (parameterIndex >= parameters.Length) throw Error("more ? than parameters");
                return new OperandValue(parameters[parameterIndex++]);
            }
            if (c == '\'') return new OperandValue(ReadQuoted('\''));
            if (c == '#') return new OperandValue(DateTime.Parse(ReadUntil('#'), CultureInfo.InvariantCulture));
            if (c == '{') return new OperandValue(Guid.Parse(ReadUntil('}')));
            if (c == '[') return new OperandProperty(ReadUntil(']'));
            if (char.IsDigit(c) || c == '.') return new OperandValue(ReadNumber());
            if (char.IsLetter(c) || c == '_' || c == '^')
            {
                int start = pos;
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == '.' || text[pos] == '^')) pos++;
                var name = text.Substring(start, pos - start);
                if (name.Equals("True", StringComparison.OrdinalIgnoreCase)) return new OperandValue(true);
                if (name.Equals("False", StringComparison.OrdinalIgnoreCase)) return new OperandValue(false);
                if (name.Equals("Null", StringComparison.OrdinalIgnoreCase)) return new OperandValue(null);
                if (!Accept("(")) return new OperandProperty(name);
                var args = new List<CriteriaOperator>();
                if (!Accept(")"))
                {
                    do args.Add(ParseOr()); while (Accept(","));
                    Expect(")");
                }
                return Enum.TryParse(name, true, out FunctionOperatorType type) && type != FunctionOperatorType.Custom
                    ? new FunctionOperator(type, args.ToArray())
                    : new FunctionOperator(name, args.ToArray());
            }
            throw Error($"unexpected '{c}'");
        }

        private string ReadQuoted(char quote)
        {
            var sb = new StringBuilder();
            pos++;
            for (; ; )
            {
                if (pos >= text.Length) throw Error("unclosed string");
                if (text[pos] == quote)
                {
                    if (pos + 1 < text.Length && text[pos + 1] == quote) { sb.Append(quote); pos += 2; continue; }
                    pos++;
                    return sb.ToString();
                }
                sb.Append(text[pos++]);
            }
        }

        private string ReadUntil(char close)
        {
            int end = text.IndexOf(close, pos + 1);
            if (end < 0) throw Error($"'{close}' expected");
            var s = text.Substring(pos + 1, end - pos - 1);
            pos = end + 1;
            return s;
        }

        private object ReadNumber()
        {
            int start = pos;
            while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
            var s = text.Substring(start, pos - start);
            if (pos < text.Length && char.ToLowerInvariant(text[pos]) == 'm') { pos++; return decimal.Parse(s, CultureInfo.InvariantCulture); }
            if (s.Contains(".")) return double.Parse(s, CultureInfo.InvariantCulture);
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : (object)long.Parse(s, CultureInfo.InvariantCulture);
        }
    }

    public class CriteriaParserException : Exception
    {
        public CriteriaParserException(string message) : base(message) { }
    }

    /// <summary>Evaluates criteria; properties are read from objects (paths through references) or store rows.</summary>
    internal static class CriteriaEvaluator
    {
        public static bool Fit(CriteriaOperator criteria, object obj) =>
            ReferenceEquals(criteria, null) || IsTrue(Evaluate(criteria, path => GetPath(obj, path)));

        public static bool IsTrue(object value) => value is bool b && b;

        public static object Evaluate(CriteriaOperator op, Func<string, object> property)
        {
            switch (op)
            {
                case null: return null;
                case QueryOperand q: return property(q.ColumnName);
                case OperandProperty p: return property(p.PropertyName);
                case OperandValue v: return v.Value;
                case GroupOperator g:
                    return g.OperatorType == GroupOperatorType.And
                        ? g.Operands.All(o => IsTrue(Evaluate(o, property)))
                        : g.Operands.Any(o => IsTrue(Evaluate(o, property)));
                case UnaryOperator u:
                    var operand = Evaluate(u.Operand, property);
                    return u.OperatorType == UnaryOperatorType.Not ? !IsTrue(operand)
                        : u.OperatorType == UnaryOperatorType.IsNull ? operand == null
                        : Arithmetic(0, operand, BinaryOperatorType.Minus);
                case InOperator i:
                    var left = Evaluate(i.LeftOperand, property);
                    return i.Operands.Any(o => AreEqual(left, Evaluate(o, property)));
                case BinaryOperator b:
                    var l = Evaluate(b.LeftOperand, property);
                    var r = Evaluate(b.RightOperand, property);
                    switch (b.OperatorType)
                    {
                        case BinaryOperatorType.Equal: return AreEqual(l, r);
                        case BinaryOperatorType.NotEqual: return !AreEqual(l, r);
                        case BinaryOperatorType.Greater: return l != null && r != null && Compare(l, r) > 0;
                        case BinaryOperatorType.Less: return l != null && r != null && Compare(l, r) < 0;
                        case BinaryOperatorType.GreaterOrEqual: return l != null && r != null && Compare(l, r) >= 0;
                        case BinaryOperatorType.LessOrEqual: return l != null && r != null && Compare(l, r) <= 0;
                        default: return Arithmetic(l, r, b.OperatorType);
                    }
                case FunctionOperator f: return EvaluateFunction(f, property);
                default: throw new NotSupportedException($"Criteria '{op.GetType().Name}' cannot be evaluated in memory.");
            }
        }

        private static object EvaluateFunction(FunctionOperator f, Func<string, object> property)
        {
            if (f.OperatorType == FunctionOperatorType.Custom)
            {
                var name = (string)((OperandValue)f.Operands[0]).Value;
                var function = CriteriaOperator.GetCustomFunction(name) ?? throw new InvalidOperationException($"Function '{name}' is not registered.");
                return function.Evaluate(f.Operands.Skip(1).Select(o => Evaluate(o, property)).ToArray());
            }
            var a = f.Operands.Select(o => Evaluate(o, property)).ToArray();
            switch (f.OperatorType)
            {
                case FunctionOperatorType.Iif: return IsTrue(a[0]) ? a[1] : a[2];
                case FunctionOperatorType.IsNull: return a.Length == 1 ? a[0] == null : a[0] ?? a[1];
                case FunctionOperatorType.IsNullOrEmpty: return string.IsNullOrEmpty(a[0] as string);
                case FunctionOperatorType.Trim: return (a[0] as string)?.Trim();
                case FunctionOperatorType.Len: return (a[0] as string)?.Length;
                case FunctionOperatorType.Upper: return (a[0] as string)?.ToUpperInvariant();
                case FunctionOperatorType.Lower: return (a[0] as string)?.ToLowerInvariant();
                case FunctionOperatorType.Contains: return a[0] is string s && a[1] is string t && s.Contains(t);
                case FunctionOperatorType.StartsWith: return a[0] is string s1 && a[1] is string t1 && s1.StartsWith(t1, StringComparison.Ordinal);
                default: return a[0] is string s2 && a[1] is string t2 && s2.EndsWith(t2, StringComparison.Ordinal);
            }
        }

        /// <summary>Reads a dotted path; a null on the way gives null. Aliased members evaluate their expression.</summary>
        public static object GetPath(object obj, string path)
        {
            foreach (var part in path.Split('.'))
            {
                if (obj == null) return null;
                if (part == "This") continue;
                if (obj is IXPSimpleObject x && x.ClassInfo.FindMember(part) is XPMemberInfo m)
                {
                    var current = obj;
                    obj = m.IsAliased ? Evaluate(CriteriaOperator.Parse(m.AliasExpression), p => GetPath(current, p)) : m.GetValue(obj);
                    continue;
                }
                var property = obj.GetType().GetProperty(part, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new InvalidOperationException($"'{obj.GetType().FullName}' has no property '{part}'.");
                obj = property.GetValue(obj);
            }
            return obj;
        }

        /// <summary>Persistent objects compare with values by key; enums compare with numbers by value.</summary>
        private static object Normalize(object value, object other)
        {
            if (value is IXPSimpleObject o && !(other is IXPSimpleObject)) return o.Session.GetKeyValue(o);
            if (value is Enum && !(other is Enum && other.GetType() == value.GetType()))
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            return value;
        }

        public static bool AreEqual(object a, object b)
        {
            var x = Normalize(a, b);
            var y = Normalize(b, a);
            if (x == null || y == null) return x == null && y == null;
            if (x is IXPSimpleObject || y is IXPSimpleObject) return StorageValues.SameObject(x, y);
            if (IsNumber(x) && IsNumber(y)) return Convert.ToDecimal(x, CultureInfo.InvariantCulture) == Convert.ToDecimal(y, CultureInfo.InvariantCulture);
            return x.Equals(y) || (x is string && y is char || x is char && y is string) && x.ToString() == y.ToString();
        }

        /// <summary>Orders values; null comes first.</summary>
        public static int Compare(object a, object b)
        {
            var x = Normalize(a, b);
            var y = Normalize(b, a);
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            if (IsNumber(x) && IsNumber(y)) return Convert.ToDecimal(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(y, CultureInfo.InvariantCulture));
            if (x is string s && y is string t) return string.Compare(s, t, StringComparison.CurrentCulture);
            if (x is IComparable c && x.GetType() == y.GetType()) return c.CompareTo(y);
            return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
        }

        private static bool IsNumber(object v) =>
            v is byte || v is sbyte || v is short || v is ushort || v is int || v is uint || v is long || v is ulong
            || v is float || v is double || v is decimal;

        public static object Arithmetic(object a, object b, BinaryOperatorType type)
        {
            if (a == null || b == null) return null;
            if (type == BinaryOperatorType.Plus && (a is string || b is string)) return string.Concat(a, b);
            if (!IsNumber(a) || !IsNumber(b)) throw new InvalidOperationException($"Cannot apply {type} to '{a}' and '{b}'.");
            var x = Convert.ToDecimal(a, CultureInfo.InvariantCulture);
            var y = Convert.ToDecimal(b, CultureInfo.InvariantCulture);
            decimal result;
            switch (type)
            {
                case BinaryOperatorType.Plus: result = x + y; break;
                case BinaryOperatorType.Minus: result = x - y; break;
                case BinaryOperatorType.Multiply: result = x * y; break;
                case BinaryOperatorType.Divide: result = x / y; break;
                default: result = x % y; break;
            }
            if (a is double || b is double || a is float || b is float) return (double)result;
            if (a is decimal || b is decimal || type == BinaryOperatorType.Divide) return result;
            return a is long || b is long ? (object)(long)result : (int)result;
        }
    }
}

namespace DevExpress.Data.Filtering.Helpers
{
    /// <summary>Tells whether objects fit criteria; properties are read from the objects.</summary>
    public class ExpressionEvaluator
    {
        private readonly CriteriaOperator criteria;

        public ExpressionEvaluator(System.ComponentModel.PropertyDescriptorCollection properties, CriteriaOperator criteria)
        {
            this.criteria = criteria;
        }

        public bool Fit(object theObject) => CriteriaEvaluator.Fit(criteria, theObject);
    }
}
