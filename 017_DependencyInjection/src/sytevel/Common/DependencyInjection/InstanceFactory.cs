/*
 * Builds objects by calling constructors through compiled expression-tree delegates that are
 * cached, so reflection runs only the first time a given type and argument-type combination is
 * seen. The typed overloads fill unused argument slots with the marker type TypeToIgnore and
 * forward to InstanceFactoryGeneric. That class keeps one cache per closed generic form, mapping a
 * target type to a delegate that invokes the matching constructor. The object-array overload keys
 * its own cache on the target type plus the runtime types of the arguments, and compiles a bridge
 * that calls the typed six-parameter overload with those types. Argument lists that cannot be
 * typed this way go to Activator.CreateInstance.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace sytevel.Common.DependencyInjection
{
    public static class InstanceFactory
    {
        /// <summary>
        /// Keyed by the target type followed by the runtime types of up to five arguments, with
        /// TypeToIgnore in absent slots; each value is a bridge delegate built by
        /// CreateCompiledConstructor below.
        /// </summary>
        private static readonly ConcurrentDictionary<Tuple<Type, Type, Type, Type, Type, Type>, CreateDelegate>
            _compiledConstructorsCache = new ConcurrentDictionary<Tuple<Type, Type, Type, Type, Type, Type>, CreateDelegate>();

        public static TInstance CreateInstance<TInstance>()
        {
            // Every slot is TypeToIgnore, so the generic factory looks up the public parameterless
            // constructor.
            return
                InstanceFactoryGeneric<TypeToIgnore, TypeToIgnore, TypeToIgnore, TypeToIgnore, TypeToIgnore>.CreateInstance
                    <TInstance>(null, null, null, null, null);
        }

        public static object CreateInstance(Type type)
        {
            return
                InstanceFactoryGeneric<TypeToIgnore, TypeToIgnore, TypeToIgnore, TypeToIgnore, TypeToIgnore>.CreateInstance(
                    type, null, null, null, null, null);
        }

        public static TInstance CreateInstance<TInstance, TArg1>(TArg1 arg1)
        {
            // Slots after the supplied arguments are TypeToIgnore and receive null; the two- to
            // five-argument overloads follow the same pattern.
            return InstanceFactoryGeneric<TArg1, TypeToIgnore, TypeToIgnore, TypeToIgnore, TypeToIgnore>.CreateInstance
                <TInstance>(arg1, null, null, null, null);
        }

        public static object CreateInstance<TArg1>(Type type, TArg1 arg1)
        {
            return
                InstanceFactoryGeneric<TArg1, TypeToIgnore, TypeToIgnore, TypeToIgnore, TypeToIgnore>.CreateInstance(type,
                    arg1, null, null, null, null);
        }

        public static TInstance CreateInstance<TInstance, TArg1, TArg2>(TArg1 arg1, TArg2 arg2)
        {
            return
                InstanceFactoryGeneric<TArg1, TArg2, TypeToIgnore, TypeToIgnore, TypeToIgnore>.CreateInstance<TInstance>(
                    arg1, arg2, null, null, null);
        }

        public static object CreateInstance<TArg1, TArg2>(Type type, TArg1 arg1, TArg2 arg2)
        {
            return
                InstanceFactoryGeneric<TArg1, TArg2, TypeToIgnore, TypeToIgnore, TypeToIgnore>.CreateInstance(type, arg1,
                    arg2, null, null, null);
        }

        public static TInstance CreateInstance<TInstance, TArg1, TArg2, TArg3>(TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            return
                InstanceFactoryGeneric<TArg1, TArg2, TArg3, TypeToIgnore, TypeToIgnore>.CreateInstance<TInstance>(arg1,
                    arg2, arg3, null, null);
        }

        public static object CreateInstance<TArg1, TArg2, TArg3>(Type type, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            return
                InstanceFactoryGeneric<TArg1, TArg2, TArg3, TypeToIgnore, TypeToIgnore>.CreateInstance(type, arg1, arg2, arg3, null, null);
        }

        public static TInstance CreateInstance<TInstance, TArg1, TArg2, TArg3, TArg4>(TArg1 arg1, TArg2 arg2, TArg3 arg3,
            TArg4 arg4)
        {
            return
                InstanceFactoryGeneric<TArg1, TArg2, TArg3, TArg4, TypeToIgnore>.CreateInstance<TInstance>(
                    arg1, arg2, arg3, arg4, null);
        }

        public static object CreateInstance<TArg1, TArg2, TArg3, TArg4>(Type type, TArg1 arg1, TArg2 arg2, TArg3 arg3,
            TArg4 arg4)
        {
            return
                InstanceFactoryGeneric<TArg1, TArg2, TArg3, TArg4, TypeToIgnore>.CreateInstance(type,
                    arg1, arg2, arg3, arg4, null);
        }

        public static TInstance CreateInstance<TInstance, TArg1, TArg2, TArg3, TArg4, TArg5>(TArg1 arg1, TArg2 arg2,
            TArg3 arg3, TArg4 arg4, TArg5 arg5)
        {
            return
                InstanceFactoryGeneric<TArg1, TArg2, TArg3, TArg4, TArg5>.CreateInstance<TInstance>(
                    arg1, arg2, arg3, arg4, arg5);
        }

        public static object CreateInstance<TArg1, TArg2, TArg3, TArg4, TArg5>(Type type, TArg1 arg1, TArg2 arg2, TArg3 arg3,
            TArg4 arg4, TArg5 arg5)
        {
            return
                InstanceFactoryGeneric<TArg1, TArg2, TArg3, TArg4, TArg5>.CreateInstance(type, 
                    arg1, arg2, arg3, arg4, arg5);
        }

        public static TInstance CreateInstance<TInstance>(params object[] args)
        {
            return (TInstance)CreateInstance(typeof(TInstance), args);
        }

        public static object CreateInstance(Type type, params object[] args)
        {
            // A null array goes straight to the parameterless path; an empty array falls through
            // and reaches the cache with all slots TypeToIgnore, which also selects the
            // parameterless constructor.
            if (args == null)
            {
                return CreateInstance(type);
            }
            // A null argument has no runtime type to key on, and the bridge has only five slots,
            // so either case falls back to Activator.CreateInstance, which resolves the
            // constructor by reflection on every call.
            if (args.Length > 5 || (args.Length != 0 && args[0] == null) ||
                (args.Length > 1 && args[1] == null) ||
                (args.Length > 2 && args[2] == null) ||
                (args.Length > 3 && args[3] == null) ||
                (args.Length > 4 && args[4] == null))
            {
                return Activator.CreateInstance(type, args);
            }

            var arg1 = (args.Length != 0 ? args[0] : null);
            var arg2 = (args.Length > 1 ? args[1] : null);
            var arg3 = (args.Length > 2 ? args[2] : null);
            var arg4 = (args.Length > 3 ? args[3] : null);
            var arg5 = (args.Length > 4 ? args[4] : null);

            // Example: (typeof(Foo), "a", 5) gives the key (Foo, String, Int32, TypeToIgnore,
            // TypeToIgnore, TypeToIgnore), so later calls with a string and an int share one
            // compiled bridge while other argument types get their own entry.
            var key = Tuple.Create(type, arg1?.GetType() ?? typeof(TypeToIgnore),
                arg2?.GetType() ?? typeof(TypeToIgnore),
                arg3?.GetType() ?? typeof(TypeToIgnore),
                arg4?.GetType() ?? typeof(TypeToIgnore),
                arg5?.GetType() ?? typeof(TypeToIgnore));

            // If building the bridge throws, GetOrAdd stores nothing and the exception reaches the
            // caller; under concurrent calls the factory may run more than once, but only one
            // delegate is kept.
            return _compiledConstructorsCache.GetOrAdd(key, key1 => CreateCompiledConstructor(key1))(type, arg1, arg2, arg3, arg4, arg5);
        }

        /// <summary>
        /// Target type plus five untyped arguments, the same shape as the six-parameter
        /// CreateInstance overload the bridge calls.
        /// </summary>
        private delegate object CreateDelegate(Type type, object arg1, object arg2, object arg3, object arg4, object arg5);

        private static CreateDelegate CreateCompiledConstructor(Tuple<Type, Type, Type, Type, Type, Type> key)
        {
            var types = new Type[] { key.Item1, key.Item2, key.Item3, key.Item4, key.Item5, key.Item6 };

            // The (Type, TArg1..TArg5) overload is the only public CreateInstance with six
            // parameters, so adding another would make Single throw; it is closed over the key's
            // argument types, e.g. <String, Int32, TypeToIgnore, TypeToIgnore, TypeToIgnore>.
            var method = typeof(InstanceFactory).GetMethods().Single(m => m.Name == "CreateInstance" && m.GetParameters().Length == 6)
                .MakeGenericMethod(key.Item2, key.Item3, key.Item4, key.Item5, key.Item6);

            var parameterExpressions = new List<ParameterExpression> { Expression.Parameter(typeof(Type)) };
            for (var i = 0; i < 5; i++)
            {
                parameterExpressions.Add(Expression.Parameter(typeof(object)));
            }

            List<Expression> args = new List<Expression> { parameterExpressions[0] };
            // Each object parameter is cast to its key type, which unboxes value types such as
            // Int32; the null values in unused slots convert to TypeToIgnore without error.
            args.AddRange(
                Enumerable.Range(1, 5).Select(i => Expression.Convert(parameterExpressions[i], types[i])));
            var call = Expression.Call(method, args);
            var lambda = Expression.Lambda<CreateDelegate>(call, parameterExpressions);
            return lambda.Compile();
        }
    }

    /// <summary>
    /// Each combination of argument types is a separate closed class, so each has its own static
    /// cache keyed only by the target type.
    /// </summary>
    internal static class InstanceFactoryGeneric<TArg1, TArg2, TArg3, TArg4, TArg5>
    {
        private static readonly ConcurrentDictionary<Type, Func<TArg1, TArg2, TArg3, TArg4, TArg5, object>>
            _compiledConstructorsCache =
                new ConcurrentDictionary<Type, Func<TArg1, TArg2, TArg3, TArg4, TArg5, object>>();

        public static TInstance CreateInstance<TInstance>(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, TArg5 arg5)
        {
            var type = typeof(TInstance);
            return
                (TInstance)
                _compiledConstructorsCache.GetOrAdd(type, m => CreateCompiledConstructor(m))(arg1, arg2, arg3, arg4, arg5);
        }

        public static object CreateInstance(Type type, TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, TArg5 arg5)
        {
            return
                _compiledConstructorsCache.GetOrAdd(type, m => CreateCompiledConstructor(m))(arg1, arg2, arg3, arg4, arg5);
        }

        private static Func<TArg1, TArg2, TArg3, TArg4, TArg5, object> CreateCompiledConstructor(Type type)
        {
            // Only slots that are not TypeToIgnore count as real constructor parameter types.
            var types = new List<Type>();
            if (typeof(TArg1) != typeof(TypeToIgnore))
            {
                types.Add(typeof(TArg1));
            }
            if (typeof(TArg2) != typeof(TypeToIgnore))
            {
                types.Add(typeof(TArg2));
            }
            if (typeof(TArg3) != typeof(TypeToIgnore))
            {
                types.Add(typeof(TArg3));
            }
            if (typeof(TArg4) != typeof(TypeToIgnore))
            {
                types.Add(typeof(TArg4));
            }
            if (typeof(TArg5) != typeof(TypeToIgnore))
            {
                types.Add(typeof(TArg5));
            }

            // The lambda always declares all five parameters so it fits the cached Func type, even
            // when fewer are passed on to the constructor.
            var parameterExpressions = new List<ParameterExpression>
            {
                Expression.Parameter(typeof(TArg1)),
                Expression.Parameter(typeof(TArg2)),
                Expression.Parameter(typeof(TArg3)),
                Expression.Parameter(typeof(TArg4)),
                Expression.Parameter(typeof(TArg5))
            };

            // GetConstructor(Type[]) searches public instance constructors; with an empty array it
            // finds the parameterless one.
            var ctor = type.GetConstructor(types.ToArray());

            // Because the throw happens inside the GetOrAdd factory, no entry is cached for this
            // type, so each later request repeats the lookup and throws again.
            if (ctor == null)
            {
                // Kein Konstruktor gefunden --> wir sammeln alle Params in einem String.
                var parameterTypes = string.Empty;
                foreach (var parameterType in types)
                {
                    parameterTypes += " '" + parameterType.FullName + "' ";
                }

                throw new InvalidOperationException(
                    string.Format(
                        "Es existiert kein Konstruktor mit den ParameterTypen ({0}) für den Typ '{1}'.",
                        parameterTypes, type));
            }

            // Passes the first types.Count parameters, which lines up only because callers put
            // TypeToIgnore in trailing slots; the remaining parameters are accepted and ignored.
            var activeParams = parameterExpressions.Take(types.Count).ToList();
            var newExp = Expression.New(ctor, activeParams);
            // The conversion to object boxes value-type results so that one delegate type serves
            // every target.
            var construct = Expression.Lambda<Func<TArg1, TArg2, TArg3, TArg4, TArg5, object>>(Expression.Convert(newExp, typeof(object)), parameterExpressions);
            return construct.Compile();
        }
    }

    /// <summary>
    /// Marks an unused argument slot; because it is internal, outside code cannot use it as a real
    /// parameter type.
    /// </summary>
    internal sealed class TypeToIgnore
    {
    }
}
