// Stand-in for DevExpress.Mvvm.UI and the native helpers of DevExpress.Mvvm (DevExpress.Mvvm
// library): the view locator that creates a view from its class name, the base of view services,
// event-args converters and the small helpers the PDF viewer control calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace DevExpress.Mvvm.UI
{
    public interface IViewLocator
    {
        object ResolveView(string name);
        Type ResolveViewType(string name);
    }

    /// <summary>Finds a view by its class name (short or full) in the given assemblies and creates it.</summary>
    public class ViewLocator : IViewLocator
    {
        private static IViewLocator defaultLocator;
        private readonly Assembly[] assemblies;

        public ViewLocator(params Assembly[] assemblies)
        {
            this.assemblies = assemblies;
        }

        /// <summary>Until set, views are looked up in the program's own assembly.</summary>
        public static IViewLocator Default
        {
            get { return defaultLocator ?? (defaultLocator = new ViewLocator(Assembly.GetEntryAssembly())); }
            set { defaultLocator = value; }
        }

        public object ResolveView(string name)
        {
            var type = ResolveViewType(name);
            return type == null ? null : Activator.CreateInstance(type);
        }

        public Type ResolveViewType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (var assembly in assemblies.Where(a => a != null).Distinct())
            {
                var type = GetTypes(assembly).FirstOrDefault(t => t.Name == name || t.FullName == name);
                if (type != null) return type;
            }

            return null;
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }
    }

    /// <summary>Base of the services a view provides to its view model.</summary>
    public abstract class ServiceBase : DependencyObject
    {
    }

    public interface IEventArgsConverter
    {
        object Convert(object sender, object args);
    }

    /// <summary>Turns the event args of a view event into the parameter of a view model command.</summary>
    public abstract class EventArgsConverterBase<TArgs> : IEventArgsConverter
    {
        object IEventArgsConverter.Convert(object sender, object args)
        {
            return args is TArgs typed ? Convert(sender, typed) : null;
        }

        protected abstract object Convert(object sender, TArgs args);
    }
}

namespace DevExpress.Mvvm.UI.Native
{
    public static class TemplateHelper
    {
        /// <summary>The root element of the template's content, when it is a T; otherwise null.</summary>
        public static T LoadFromTemplate<T>(DataTemplate template) where T : class
        {
            return template?.LoadContent() as T;
        }
    }

    public static class AssignableServiceHelper2<TOwner, TService>
        where TOwner : FrameworkElement
        where TService : class
    {
        /// <summary>Runs the action with the service for the owner element.</summary>
        public static void DoServiceAction(DependencyObject owner, TService service, Action<TService> action)
        {
            if (service != null)
            {
                action(service);
            }
        }
    }
}

namespace DevExpress.Mvvm.Native
{
    public static class MayBe
    {
        /// <summary>evaluator(input), or fallback() when input is null.</summary>
        public static TResult Return<TInput, TResult>(this TInput input, Func<TInput, TResult> evaluator, Func<TResult> fallback)
            where TInput : class
        {
            return input != null ? evaluator(input) : fallback();
        }
    }
}
