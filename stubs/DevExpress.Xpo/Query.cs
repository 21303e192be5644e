// Stands in for DevExpress XPO: LINQ queries over a session's objects, and the turning of a LINQ
// predicate into criteria.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpo
{
    public interface ICustomFunctionOperatorQueryable
    {
        MethodInfo GetMethodInfo();
    }

    /// <summary>
    /// Runs LINQ over the objects the session sees (stored, in memory and new). Persistent objects
    /// compare by class and key, so objects of another session match too; a null on a path gives
    /// null instead of an exception.
    /// </summary>
    public class XPQuery<T> : IOrderedQueryable<T>, IQueryProvider
    {
        public XPQuery(Session session) : this(session, false) { }

        public XPQuery(Session session, bool inTransaction)
        {
            Session = session;
            Expression = Expression.Constant(this);
        }

        private XPQuery(Session session, Expression expression)
        {
            Session = session;
            Expression = expression;
        }

        public Session Session { get; }
        public Expression Expression { get; }
        public Type ElementType => typeof(T);
        public IQueryProvider Provider => this;

        public IEnumerator<T> GetEnumerator() => Execute<IEnumerable<T>>(Expression).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public IQueryable CreateQuery(Expression expression) =>
            (IQueryable)Activator.CreateInstance(typeof(XPQuery<>).MakeGenericType(expression.Type.GetGenericArguments().Last()),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { Session, expression }, null);

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new XPQuery<TElement>(Session, expression);

        /// <summary>Counts and other aggregates run on objects made only for them (Session.Peek).</summary>
        public TResult Execute<TResult>(Expression expression)
        {
            TResult Run()
            {
                var rewritten = new Rewriter().Visit(expression);
                return ((IQueryProvider)new EnumerableQuery<TResult>(rewritten)).Execute<TResult>(rewritten);
            }
            return typeof(TResult).IsValueType || typeof(TResult) == typeof(string) ? Session.Peek(Run) : Run();
        }

        public object Execute(Expression expression)
        {
            var rewritten = new Rewriter().Visit(expression);
            return Expression.Lambda(rewritten).Compile().DynamicInvoke();
        }

        internal IQueryable Load() => Session.GetAllObjects(Session.GetClassInfo(typeof(T))).OfType<T>().ToList().AsQueryable();

        /// <summary>The criteria that a LINQ predicate stands for.</summary>
        public static CriteriaOperator TransformExpression(Session session, Expression<Func<T, bool>> expression) =>
            LinqToCriteria.Convert(expression.Body, expression.Parameters[0]);
    }

    internal sealed class Rewriter : ExpressionVisitor
    {
        private static readonly MethodInfo sameObject = typeof(StorageValues).GetMethod(nameof(StorageValues.SameObject));
        private static readonly MethodInfo evaluate = typeof(Rewriter).GetMethod(nameof(EvaluateFunction), BindingFlags.NonPublic | BindingFlags.Static);

        private static object EvaluateFunction(ICustomFunctionOperator function, object[] operands) => function.Evaluate(operands);

        /// <summary>A call of a registered custom function's method runs the function's Evaluate.</summary>
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var function = CriteriaOperator.GetCustomFunction(node.Method);
            if (function == null) return base.VisitMethodCall(node);
            var operands = Expression.NewArrayInit(typeof(object), node.Arguments.Select(a => Expression.Convert(Visit(a), typeof(object))));
            return Expression.Convert(Expression.Call(evaluate, Expression.Constant(function), operands), node.Type);
        }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            if (node.Value is IQueryable q && q.GetType().IsGenericType && q.GetType().GetGenericTypeDefinition() == typeof(XPQuery<>))
            {
                var loaded = (IQueryable)q.GetType().GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(q, null);
                return Expression.Constant(loaded, typeof(IQueryable<>).MakeGenericType(q.ElementType));
            }
            return node;
        }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            if ((node.NodeType == ExpressionType.Equal || node.NodeType == ExpressionType.NotEqual)
                && typeof(IXPSimpleObject).IsAssignableFrom(node.Left.Type) && typeof(IXPSimpleObject).IsAssignableFrom(node.Right.Type))
            {
                Expression same = Expression.Call(sameObject, Expression.Convert(Visit(node.Left), typeof(object)), Expression.Convert(Visit(node.Right), typeof(object)));
                return node.NodeType == ExpressionType.Equal ? same : Expression.Not(same);
            }
            return base.VisitBinary(node);
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            var inner = Visit(node.Expression);
            if (inner == null || !typeof(IXPSimpleObject).IsAssignableFrom(inner.Type) || inner is ParameterExpression)
                return node.Update(inner);
            return Expression.Condition(Expression.Equal(inner, Expression.Constant(null, inner.Type)),
                Expression.Default(node.Type), node.Update(inner));
        }
    }

    /// <summary>Converts a LINQ predicate body into criteria; parts without the parameter become values.</summary>
    internal static class LinqToCriteria
    {
        public static CriteriaOperator Convert(Expression e, ParameterExpression p)
        {
            switch (e)
            {
                case UnaryExpression u when u.NodeType == ExpressionType.Not:
                    return new UnaryOperator(UnaryOperatorType.Not, Convert(u.Operand, p));
                case UnaryExpression u when u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked || u.NodeType == ExpressionType.Quote:
                    return Convert(u.Operand, p);
                case BinaryExpression b when b.NodeType == ExpressionType.AndAlso || b.NodeType == ExpressionType.OrElse:
                    return new GroupOperator(b.NodeType == ExpressionType.AndAlso ? GroupOperatorType.And : GroupOperatorType.Or, Convert(b.Left, p), Convert(b.Right, p));
                case BinaryExpression b when UsesParameter(b, p):
                    var left = Convert(b.Left, p);
                    var right = Convert(b.Right, p);
                    if (b.NodeType == ExpressionType.Equal || b.NodeType == ExpressionType.NotEqual)
                    {
                        var other = right is OperandValue rv && rv.Value == null ? left : left is OperandValue lv && lv.Value == null ? right : null;
                        if (!ReferenceEquals(other, null))
                        {
                            var isNull = new UnaryOperator(UnaryOperatorType.IsNull, other);
                            return b.NodeType == ExpressionType.Equal ? isNull : (CriteriaOperator)new UnaryOperator(UnaryOperatorType.Not, isNull);
                        }
                    }
                    return new BinaryOperator(left, right, BinaryType(b.NodeType));
                case MemberExpression m when UsesParameter(m, p):
                    return new OperandProperty(Path(m, p));
                case ParameterExpression pe when pe == p:
                    return new OperandProperty("This");
                case MethodCallExpression c when UsesParameter(c, p):
                    var args = (c.Object == null ? c.Arguments : new[] { c.Object }.Concat(c.Arguments)).Select(a => Convert(a, p)).ToArray();
                    if (c.Method.DeclaringType == typeof(string) && Enum.TryParse(c.Method.Name, out FunctionOperatorType type))
                        return new FunctionOperator(type, args);
                    return new FunctionOperator(CriteriaOperator.GetCustomFunction(c.Method)?.Name ?? c.Method.Name, args);
                default:
                    return new OperandValue(Expression.Lambda(e).Compile().DynamicInvoke());
            }
        }

        private static string Path(Expression e, ParameterExpression p)
        {
            var names = new List<string>();
            while (e is MemberExpression m) { names.Insert(0, m.Member.Name); e = m.Expression; }
            while (e is UnaryExpression u) e = u.Operand;
            if (e != p) throw new NotSupportedException($"Cannot turn '{e}' into criteria.");
            return string.Join(".", names);
        }

        private static bool UsesParameter(Expression e, ParameterExpression p)
        {
            var finder = new ParameterFinder(p);
            finder.Visit(e);
            return finder.Found;
        }

        private static BinaryOperatorType BinaryType(ExpressionType t)
        {
            switch (t)
            {
                case ExpressionType.Equal: return BinaryOperatorType.Equal;
                case ExpressionType.NotEqual: return BinaryOperatorType.NotEqual;
                case ExpressionType.GreaterThan: return BinaryOperatorType.Greater;
                case ExpressionType.GreaterThanOrEqual: return BinaryOperatorType.GreaterOrEqual;
                case ExpressionType.LessThan: return BinaryOperatorType.Less;
                case ExpressionType.LessThanOrEqual: return BinaryOperatorType.LessOrEqual;
                case ExpressionType.Add: return BinaryOperatorType.Plus;
                case ExpressionType.Subtract: return BinaryOperatorType.Minus;
                case ExpressionType.Multiply: return BinaryOperatorType.Multiply;
                case ExpressionType.Divide: return BinaryOperatorType.Divide;
                case ExpressionType.Modulo: return BinaryOperatorType.Modulo;
                default: throw new NotSupportedException($"Cannot turn '{t}' into criteria.");
            }
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            private readonly ParameterExpression parameter;
            public ParameterFinder(ParameterExpression parameter) { this.parameter = parameter; }
            public bool Found { get; private set; }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found |= node == parameter;
                return node;
            }
        }
    }

    public static class SessionQueryExtensions
    {
        public static XPQuery<T> Query<T>(this Session session) => new XPQuery<T>(session);

        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> query, CancellationToken cancellationToken = default)
        {
            try
            {
                return Task.FromResult(query.ToList());
            }
            catch (Exception e)
            {
                return Task.FromException<List<T>>(e);
            }
        }
    }
}
