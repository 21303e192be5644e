using System;
using System.Reflection;
using System.Threading.Tasks;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Erweiterung eines Typen.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Führt eine eine <see cref="System.Reflection.MethodInfo"/> auf einer Instanz aus.
        /// </summary>
        /// <typeparam name="TResult">Ergebnis Typ.</typeparam>
        /// <param name="methodInfo"><see cref="System.Reflection.MethodInfo"/> Objekt.</param>
        /// <param name="instance">Instanz.</param>
        /// <param name="parameters">Parameter.</param>
        /// <returns>Eine <see cref="System.Threading.Tasks.Task{T}"/>.</returns>
        public static async Task<TResult?> InvokeAsync<TResult>(this System.Reflection.MethodInfo methodInfo, Object instance, params object[] parameters) where TResult : struct
        {
            // The cast throws if the awaited result is not TResult or null.
            return (TResult?)await InvokeAsync(methodInfo, instance, parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Führt eine eine <see cref="System.Reflection.MethodInfo"/> auf einer Instanz aus.
        /// </summary>
        /// <param name="methodInfo"><see cref="System.Reflection.MethodInfo"/> Objekt.</param>
        /// <param name="instance">Instanz.</param>
        /// <param name="parameters">Parameter.</param>
        /// <returns>Ein Objekt.</returns>
        public static async Task<object> InvokeAsync(this System.Reflection.MethodInfo methodInfo, Object instance, params object[] parameters)
        {
            if (methodInfo == null)
            {
                throw new System.ArgumentNullException(nameof(methodInfo));
            }

            // The method must return a Task; any other return type throws InvalidCastException
            // here.
            var task = (System.Threading.Tasks.Task)methodInfo.Invoke(instance, parameters);
            if (task == null)
            {
                return null;
            }

            // Exceptions from the awaited method surface here; exceptions thrown synchronously by
            // Invoke come wrapped in TargetInvocationException.
            await task.ConfigureAwait(false);

            // Read via reflection because the Task's generic argument is not known at compile
            // time; a plain Task still exposes a Result property of a placeholder type at run
            // time.
            var resultProperty = task.GetType().GetProperty("Result");
            var result = resultProperty?.GetValue(task);

            return result;
        }

        /// <summary>
        /// Stellt fest, ob es sich um eine <see cref="System.Reflection.MethodInfo"/> handelt, die mit <see cref="await"/> verwendet werden kann.
        /// </summary>
        /// <param name="methodInfo"><see cref="System.Reflection.MethodInfo"/> Objekt.</param>
        /// <returns><c>true</c> die methode kann <see cref="await"/> verwendet werden, <c>false</c> ansonsten.</returns>
        public static bool IsAwaitable(this System.Reflection.MethodInfo methodInfo)
        {
            if (methodInfo == null)
            {
                throw new System.ArgumentNullException(nameof(methodInfo));
            }

            // Only a GetAwaiter method on the return type counts; an extension-method awaiter is
            // not found.
            return methodInfo.ReturnType.GetMethod(nameof(System.Threading.Tasks.Task<object>.GetAwaiter)) != null;
        }

        /// <summary>
        /// Ruft die Beschreibung aus Attribut <see cref="T:System.ComponentModel.DescriptionAttribute"/> oder Xml Dokumentation eines <see cref="System.Reflection.MemberInfo"/>. 
        /// Es wird zuerst in der Attribut <see cref="T:System.ComponentModel.DescriptionAttribute"/> gesucht, sollte hier keine Beschreibung gefunden werden wird in der Xml Dokumentation 
        /// der Assembly gesucht.<br/>
        /// Die Xml Dokumentation muss bei der Übersetzung generiert werden. Die Projektebenschaften unter dem Tab Erstellung haben die Option "XML-Dokumentationsdatei".
        /// </summary>
        /// <returns>Die Beschreibung.</returns>
        public static string GetDescription(this MemberInfo memberInfo)
        {
            // A memberInfo of null throws from GetCustomAttribute.
            var attribute = memberInfo.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
            if (!string.IsNullOrEmpty(attribute?.Description))
            {
                return attribute.Description;
            }

            // Used only when the attribute is missing or its text is empty.
            return memberInfo.GetXmlDocumentation();
        }
    }
}
