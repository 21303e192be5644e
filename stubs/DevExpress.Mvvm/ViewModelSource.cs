// Stand-in for DevExpress.Mvvm.POCO (DevExpress.Mvvm library): ViewModelSource emits, once per view
// model class, a subclass that
//  - overrides every virtual auto-property setter: an unchanged value does nothing; otherwise
//    On<Name>Changing(new) runs, the value is stored, PropertyChanged is raised and
//    On<Name>Changed() / On<Name>Changed(old) runs (not while the constructor runs);
//  - overrides every [ServiceProperty] getter to return the service from the view model's container;
//  - adds an ICommand property <Method>Command for each public void/Task method with at most one
//    parameter (not [Command(false)]), guarded by Can<Method> where present;
//  - implements INotifyPropertyChanged, ISupportServices and, where the class lacks them,
//    ISupportParentViewModel and ISupportParameter.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DevExpress.Mvvm.DataAnnotations;

namespace DevExpress.Mvvm.POCO
{
    /// <summary>Implemented by every generated view model class.</summary>
    public interface IPOCOViewModel
    {
        void RaisePropertyChanged(string propertyName);
    }

    public static class ViewModelSource
    {
        private static readonly ConcurrentDictionary<Type, Type> pocoTypes = new ConcurrentDictionary<Type, Type>();

        public static T Create<T>() where T : class, new()
        {
            return (T)Activator.CreateInstance(GetPOCOType(typeof(T)));
        }

        /// <summary>Creates the generated class through the constructor named in the expression,
        /// e.g. () => new CustomerViewModel(id).</summary>
        public static T Create<T>(Expression<Func<T>> constructorExpression) where T : class
        {
            var newExpression = constructorExpression.Body as NewExpression;
            if (newExpression == null)
            {
                throw new ArgumentException("Expected a constructor call such as () => new ViewModel().", nameof(constructorExpression));
            }

            var arguments = newExpression.Arguments.Select(argument => Expression.Lambda(argument).Compile().DynamicInvoke()).ToArray();
            var parameterTypes = newExpression.Constructor.GetParameters().Select(p => p.ParameterType).ToArray();
            var constructor = GetPOCOType(newExpression.Type).GetConstructor(parameterTypes);
            try
            {
                return (T)constructor.Invoke(arguments);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        public static Type GetPOCOType(Type type)
        {
            return pocoTypes.GetOrAdd(type, t => new POCOTypeBuilder(t).Build());
        }
    }

    public static class POCOViewModelExtensions
    {
        /// <summary>No designer hosts these view models here, so this is always false.</summary>
        public static bool IsInDesignMode(this object viewModel)
        {
            return false;
        }

        /// <summary>Raises PropertyChanged for the last member named in the expression, e.g. "Title"
        /// for x => x.Title and "Name" for x => x.Entity.Name.</summary>
        public static void RaisePropertyChanged<T, TProperty>(this T viewModel, Expression<Func<T, TProperty>> propertyExpression)
        {
            (viewModel as IPOCOViewModel)?.RaisePropertyChanged(GetPropertyName(propertyExpression.Body));
        }

        /// <summary>Tells the bindings that every property may have changed.</summary>
        public static void RaisePropertiesChanged(this object viewModel)
        {
            (viewModel as IPOCOViewModel)?.RaisePropertyChanged(string.Empty);
        }

        public static T GetParentViewModel<T>(this object viewModel) where T : class
        {
            return (viewModel as ISupportParentViewModel)?.ParentViewModel as T;
        }

        public static void SetParentViewModel(this object viewModel, object parentViewModel)
        {
            ((ISupportParentViewModel)viewModel).ParentViewModel = parentViewModel;
        }

        private static string GetPropertyName(Expression expression)
        {
            while (expression is UnaryExpression unary)
            {
                expression = unary.Operand;
            }

            var member = expression as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("Expected a property expression such as x => x.Name.");
            }

            return member.Member.Name;
        }
    }

    /// <summary>Called by the generated classes; not for other code.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class POCOViewModelHelper
    {
        public static bool AreEqual<T>(T oldValue, T newValue)
        {
            return EqualityComparer<T>.Default.Equals(oldValue, newValue);
        }

        public static object GetService(object viewModel, Type serviceType, int searchMode, string key)
        {
            var container = (viewModel as ISupportServices)?.ServiceContainer ?? ServiceContainer.Default;
            return container.GetService(serviceType, key, (ServiceSearchMode)searchMode);
        }

        public static ICommand CreateCommand(object viewModel, string methodName, int parameterCount)
        {
            var type = viewModel.GetType().BaseType;
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .First(m => m.Name == methodName && m.GetParameters().Length == parameterCount);
            var parameterType = parameterCount == 1 ? method.GetParameters()[0].ParameterType : typeof(object);
            var canMethod = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == "Can" + methodName && m.ReturnType == typeof(bool)
                    && m.GetParameters().Length == parameterCount
                    && (parameterCount == 0 || m.GetParameters()[0].ParameterType == parameterType));
            bool isAsync = typeof(Task).IsAssignableFrom(method.ReturnType);

            Func<object, object[]> arguments = p => parameterCount == 0 ? new object[0] : new[] { p };
            Func<object, bool> canExecute = canMethod == null ? (Func<object, bool>)null : p => (bool)Invoke(canMethod, viewModel, arguments(p));
            var builder = typeof(POCOViewModelHelper).GetMethod(isAsync ? nameof(CreateAsyncCommand) : nameof(CreateDelegateCommand), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(parameterType);
            return (ICommand)builder.Invoke(null, new object[] { (Func<object, object>)(p => Invoke(method, viewModel, arguments(p))), canExecute });
        }

        private static ICommand CreateDelegateCommand<T>(Func<object, object> execute, Func<object, bool> canExecute)
        {
            return new DelegateCommand<T>(p => execute(p), canExecute == null ? (Func<T, bool>)null : p => canExecute(p));
        }

        private static ICommand CreateAsyncCommand<T>(Func<object, object> execute, Func<object, bool> canExecute)
        {
            return new AsyncCommand<T>(p => (Task)execute(p), canExecute == null ? (Func<T, bool>)null : p => canExecute(p));
        }

        private static object Invoke(MethodInfo method, object target, object[] arguments)
        {
            try
            {
                return method.Invoke(target, arguments);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }
    }

    internal class POCOTypeBuilder
    {
        private static readonly ModuleBuilder module = AssemblyBuilder
            .DefineDynamicAssembly(new AssemblyName("DevExpress.Mvvm.POCO.Generated"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("DevExpress.Mvvm.POCO.Generated");
        private static int counter;

        private const BindingFlags DeclaredMembers = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private const BindingFlags AllMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly Type baseType;
        private TypeBuilder typeBuilder;
        private FieldBuilder constructedField;
        private FieldBuilder propertyChangedField;
        private MethodBuilder raiseMethod;

        public POCOTypeBuilder(Type baseType)
        {
            this.baseType = baseType;
        }

        public Type Build()
        {
            if (baseType.IsSealed || baseType.IsValueType)
            {
                throw new InvalidOperationException($"'{baseType}' cannot be used as a POCO view model: it must be a class that is not sealed.");
            }

            if (typeof(INotifyPropertyChanged).IsAssignableFrom(baseType))
            {
                throw new InvalidOperationException($"'{baseType}' already implements INotifyPropertyChanged.");
            }

            string name = $"{baseType.Namespace}.{baseType.Name.Replace('`', '_')}_{System.Threading.Interlocked.Increment(ref counter)}";
            typeBuilder = module.DefineType(name, TypeAttributes.Public | TypeAttributes.Class, baseType);
            constructedField = typeBuilder.DefineField("pocoConstructed", typeof(bool), FieldAttributes.Private);

            BuildPropertyChanged();
            BuildConstructors();
            BuildServices();
            if (!typeof(ISupportParentViewModel).IsAssignableFrom(baseType))
            {
                BuildStoredProperty(typeof(ISupportParentViewModel), nameof(ISupportParentViewModel.ParentViewModel), "OnParentViewModelChanged", true);
            }

            if (!typeof(ISupportParameter).IsAssignableFrom(baseType))
            {
                BuildStoredProperty(typeof(ISupportParameter), nameof(ISupportParameter.Parameter), "OnParameterChanged", false);
            }

            BuildBindableProperties();
            BuildServiceProperties();
            BuildCommands();
            return typeBuilder.CreateTypeInfo().AsType();
        }

        private void BuildPropertyChanged()
        {
            typeBuilder.AddInterfaceImplementation(typeof(INotifyPropertyChanged));
            typeBuilder.AddInterfaceImplementation(typeof(IPOCOViewModel));
            propertyChangedField = typeBuilder.DefineField("propertyChanged", typeof(PropertyChangedEventHandler), FieldAttributes.Private);

            var eventBuilder = typeBuilder.DefineEvent(nameof(INotifyPropertyChanged.PropertyChanged), EventAttributes.None, typeof(PropertyChangedEventHandler));
            eventBuilder.SetAddOnMethod(BuildHandlerAccessor("add_PropertyChanged", nameof(Delegate.Combine)));
            eventBuilder.SetRemoveOnMethod(BuildHandlerAccessor("remove_PropertyChanged", nameof(Delegate.Remove)));

            raiseMethod = typeBuilder.DefineMethod("DevExpress.Mvvm.POCO.IPOCOViewModel.RaisePropertyChanged",
                MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                typeof(void), new[] { typeof(string) });
            var il = raiseMethod.GetILGenerator();
            var done = il.DefineLabel();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, propertyChangedField);
            il.Emit(OpCodes.Dup);
            var raise = il.DefineLabel();
            il.Emit(OpCodes.Brtrue_S, raise);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Br_S, done);
            il.MarkLabel(raise);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Newobj, typeof(PropertyChangedEventArgs).GetConstructor(new[] { typeof(string) }));
            il.Emit(OpCodes.Callvirt, typeof(PropertyChangedEventHandler).GetMethod("Invoke"));
            il.MarkLabel(done);
            il.Emit(OpCodes.Ret);
            typeBuilder.DefineMethodOverride(raiseMethod, typeof(IPOCOViewModel).GetMethod(nameof(IPOCOViewModel.RaisePropertyChanged)));
        }

        private MethodBuilder BuildHandlerAccessor(string name, string delegateMethod)
        {
            var method = typeBuilder.DefineMethod(name,
                MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName,
                typeof(void), new[] { typeof(PropertyChangedEventHandler) });
            var il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, propertyChangedField);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, typeof(Delegate).GetMethod(delegateMethod, new[] { typeof(Delegate), typeof(Delegate) }));
            il.Emit(OpCodes.Castclass, typeof(PropertyChangedEventHandler));
            il.Emit(OpCodes.Stfld, propertyChangedField);
            il.Emit(OpCodes.Ret);
            var contractEvent = typeof(INotifyPropertyChanged).GetEvent(nameof(INotifyPropertyChanged.PropertyChanged));
            typeBuilder.DefineMethodOverride(method, delegateMethod == nameof(Delegate.Combine) ? contractEvent.GetAddMethod() : contractEvent.GetRemoveMethod());
            return method;
        }

        /// <summary>One public constructor per accessible base constructor; change callbacks start
        /// once the base constructor has returned.</summary>
        private void BuildConstructors()
        {
            foreach (var constructor in baseType.GetConstructors(AllMembers).Where(c => c.IsPublic || c.IsFamily || c.IsFamilyOrAssembly))
            {
                var parameterTypes = constructor.GetParameters().Select(p => p.ParameterType).ToArray();
                var builder = typeBuilder.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig, CallingConventions.HasThis, parameterTypes);
                var il = builder.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                for (int i = 1; i <= parameterTypes.Length; i++)
                {
                    il.Emit(OpCodes.Ldarg, i);
                }

                il.Emit(OpCodes.Call, constructor);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldc_I4_1);
                il.Emit(OpCodes.Stfld, constructedField);
                il.Emit(OpCodes.Ret);
            }
        }

        private void BuildServices()
        {
            if (typeof(ISupportServices).IsAssignableFrom(baseType))
            {
                return;
            }

            typeBuilder.AddInterfaceImplementation(typeof(ISupportServices));
            var field = typeBuilder.DefineField("serviceContainer", typeof(IServiceContainer), FieldAttributes.Private);
            var getter = typeBuilder.DefineMethod("DevExpress.Mvvm.ISupportServices.get_ServiceContainer",
                MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName,
                typeof(IServiceContainer), Type.EmptyTypes);
            var il = getter.GetILGenerator();
            var ready = il.DefineLabel();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Brtrue_S, ready);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Newobj, typeof(ServiceContainer).GetConstructor(new[] { typeof(object) }));
            il.Emit(OpCodes.Stfld, field);
            il.MarkLabel(ready);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Ret);
            typeBuilder.DefineMethodOverride(getter, typeof(ISupportServices).GetProperty(nameof(ISupportServices.ServiceContainer)).GetGetMethod());
            var property = typeBuilder.DefineProperty("DevExpress.Mvvm.ISupportServices.ServiceContainer", PropertyAttributes.None, typeof(IServiceContainer), Type.EmptyTypes);
            property.SetGetMethod(getter);
        }

        /// <summary>Implements ParentViewModel / Parameter for a class that has neither, calling
        /// OnParentViewModelChanged(old) / OnParameterChanged() where the class declares them.</summary>
        private void BuildStoredProperty(Type contract, string propertyName, string callbackName, bool callbackTakesOld)
        {
            typeBuilder.AddInterfaceImplementation(contract);
            var field = typeBuilder.DefineField(char.ToLowerInvariant(propertyName[0]) + propertyName.Substring(1), typeof(object), FieldAttributes.Private);
            var contractProperty = contract.GetProperty(propertyName);
            var attributes = MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName;

            var getter = typeBuilder.DefineMethod(contract.FullName + ".get_" + propertyName, attributes, typeof(object), Type.EmptyTypes);
            var il = getter.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Ret);
            typeBuilder.DefineMethodOverride(getter, contractProperty.GetGetMethod());

            var callback = FindCallback(callbackName, callbackTakesOld ? typeof(object) : null);
            var setter = typeBuilder.DefineMethod(contract.FullName + ".set_" + propertyName, attributes, typeof(void), new[] { typeof(object) });
            il = setter.GetILGenerator();
            var old = il.DeclareLocal(typeof(object));
            var done = il.DefineLabel();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Stloc, old);
            il.Emit(OpCodes.Ldloc, old);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Beq, done);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, field);
            EmitCallback(il, callback, () => il.Emit(OpCodes.Ldloc, old));

            il.MarkLabel(done);
            il.Emit(OpCodes.Ret);
            typeBuilder.DefineMethodOverride(setter, contractProperty.GetSetMethod());

            var property = typeBuilder.DefineProperty(contract.FullName + "." + propertyName, PropertyAttributes.None, typeof(object), Type.EmptyTypes);
            property.SetGetMethod(getter);
            property.SetSetMethod(setter);
        }

        /// <summary>Overrides the setters of the virtual auto-properties, most derived declaration first.</summary>
        private void BuildBindableProperties()
        {
            var handled = new HashSet<MethodInfo>();
            for (var type = baseType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var property in type.GetProperties(DeclaredMembers))
                {
                    var setter = property.GetSetMethod(true);
                    var getter = property.GetGetMethod(true);
                    if (setter == null || getter == null || property.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }

                    if (!handled.Add(setter.GetBaseDefinition()))
                    {
                        continue;
                    }

                    if (!setter.IsVirtual || setter.IsFinal || setter.IsPrivate || setter.IsAssembly || setter.IsFamilyAndAssembly
                        || !setter.IsDefined(typeof(CompilerGeneratedAttribute), false))
                    {
                        continue;
                    }

                    BuildSetter(property, getter, setter);
                }
            }
        }

        private void BuildSetter(PropertyInfo property, MethodInfo getter, MethodInfo setter)
        {
            var propertyType = property.PropertyType;
            var access = setter.IsPublic ? MethodAttributes.Public : MethodAttributes.Family;
            var method = typeBuilder.DefineMethod(setter.Name, access | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                typeof(void), new[] { propertyType });
            var changing = FindCallback("On" + property.Name + "Changing", propertyType);
            var changed = FindCallback("On" + property.Name + "Changed", propertyType);

            var il = method.GetILGenerator();
            var old = il.DeclareLocal(propertyType);
            var notify = il.DefineLabel();
            var done = il.DefineLabel();

            // While the constructor runs the value is only stored.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, constructedField);
            il.Emit(OpCodes.Brtrue_S, notify);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, setter);
            il.Emit(OpCodes.Ret);

            il.MarkLabel(notify);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Callvirt, getter);
            il.Emit(OpCodes.Stloc, old);
            il.Emit(OpCodes.Ldloc, old);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, typeof(POCOViewModelHelper).GetMethod(nameof(POCOViewModelHelper.AreEqual)).MakeGenericMethod(propertyType));
            il.Emit(OpCodes.Brtrue, done);
            EmitCallback(il, changing, () => il.Emit(OpCodes.Ldarg_1));

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, setter);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, raiseMethod);
            EmitCallback(il, changed, () => il.Emit(OpCodes.Ldloc, old));

            il.MarkLabel(done);
            il.Emit(OpCodes.Ret);
            typeBuilder.DefineMethodOverride(method, setter);
        }

        /// <summary>Overrides each [ServiceProperty] getter to look the service up by its type.</summary>
        private void BuildServiceProperties()
        {
            var handled = new HashSet<MethodInfo>();
            for (var type = baseType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var property in type.GetProperties(DeclaredMembers))
                {
                    var getter = property.GetGetMethod(true);
                    var attribute = property.GetCustomAttribute<ServicePropertyAttribute>(false);
                    if (getter == null || !handled.Add(getter.GetBaseDefinition()) || attribute == null
                        || !getter.IsVirtual || getter.IsFinal || getter.IsPrivate || getter.IsAssembly || getter.IsFamilyAndAssembly)
                    {
                        continue;
                    }

                    var access = getter.IsPublic ? MethodAttributes.Public : MethodAttributes.Family;
                    var method = typeBuilder.DefineMethod(getter.Name, access | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                        property.PropertyType, Type.EmptyTypes);
                    var il = method.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldtoken, property.PropertyType);
                    il.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
                    il.Emit(OpCodes.Ldc_I4, (int)attribute.SearchMode);
                    if (attribute.Key == null) il.Emit(OpCodes.Ldnull); else il.Emit(OpCodes.Ldstr, attribute.Key);
                    il.Emit(OpCodes.Call, typeof(POCOViewModelHelper).GetMethod(nameof(POCOViewModelHelper.GetService)));
                    il.Emit(OpCodes.Castclass, property.PropertyType);
                    il.Emit(OpCodes.Ret);
                    typeBuilder.DefineMethodOverride(method, getter);
                }
            }
        }

        /// <summary>Adds <Method>Command properties, created on first read.</summary>
        private void BuildCommands()
        {
            var candidates = baseType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.DeclaringType != typeof(object) && !m.IsSpecialName && !m.IsGenericMethodDefinition
                    && (m.ReturnType == typeof(void) || typeof(Task).IsAssignableFrom(m.ReturnType))
                    && m.GetParameters().Length <= 1 && !m.GetParameters().Any(p => p.ParameterType.IsByRef || p.IsOut))
                .Select(m => new { Method = m, Attribute = (CommandAttribute)Attribute.GetCustomAttribute(m, typeof(CommandAttribute), true) })
                .Where(c => c.Attribute == null || c.Attribute.IsCommand)
                .GroupBy(c => c.Attribute?.Name ?? c.Method.Name + "Command")
                .Where(g => g.Count() == 1);

            foreach (var group in candidates)
            {
                var method = group.Single().Method;
                string propertyName = group.Key;
                if (baseType.GetMember(propertyName, AllMembers).Any())
                {
                    continue;
                }

                var field = typeBuilder.DefineField("command" + propertyName, typeof(ICommand), FieldAttributes.Private);
                var getter = typeBuilder.DefineMethod("get_" + propertyName,
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName, typeof(ICommand), Type.EmptyTypes);
                var il = getter.GetILGenerator();
                var ready = il.DefineLabel();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, field);
                il.Emit(OpCodes.Brtrue_S, ready);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldstr, method.Name);
                il.Emit(OpCodes.Ldc_I4, method.GetParameters().Length);
                il.Emit(OpCodes.Call, typeof(POCOViewModelHelper).GetMethod(nameof(POCOViewModelHelper.CreateCommand)));
                il.Emit(OpCodes.Stfld, field);
                il.MarkLabel(ready);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, field);
                il.Emit(OpCodes.Ret);
                var property = typeBuilder.DefineProperty(propertyName, PropertyAttributes.None, typeof(ICommand), Type.EmptyTypes);
                property.SetGetMethod(getter);
            }
        }

        /// <summary>A callback the subclass may call: without parameter or with one of the property type.</summary>
        private MethodInfo FindCallback(string name, Type parameterType)
        {
            var methods = baseType.GetMethods(AllMembers)
                .Where(m => m.Name == name && !m.IsGenericMethodDefinition && (m.IsPublic || m.IsFamily || m.IsFamilyOrAssembly))
                .ToList();
            return methods.FirstOrDefault(m => m.GetParameters().Length == 0)
                ?? methods.FirstOrDefault(m => parameterType != null && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == parameterType);
        }

        /// <summary>Calls the callback on this, with the argument pushArgument loads when it takes one.</summary>
        private static void EmitCallback(ILGenerator il, MethodInfo callback, Action pushArgument)
        {
            if (callback == null) return;
            il.Emit(OpCodes.Ldarg_0);
            if (callback.GetParameters().Length == 1) pushArgument();
            il.Emit(callback.IsVirtual && !callback.IsFinal ? OpCodes.Callvirt : OpCodes.Call, callback);
            if (callback.ReturnType != typeof(void)) il.Emit(OpCodes.Pop);
        }
    }
}
