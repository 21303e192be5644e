using System;
using System.Reflection;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Extensions the service core uses.
    /// </summary>
    public static class ServiceCoreExtensions
    {
        /// <summary>
        /// The caption a service greets with: product (else assembly name) and version, e.g.
        /// "sytevel.Service.Core 1.0.0.0".
        /// </summary>
        public static string Hello(this Assembly assembly)
        {
            var product = assembly.GetCustomAttribute<AssemblyProductAttribute>();
            string name = string.IsNullOrEmpty(product?.Product) ? assembly.GetName().Name : product.Product;

            return $"{name} {assembly.GetName().Version}";
        }

        /// <summary>
        /// Replaces each of oldValues by the newValue at the same position, comparing as comparisonType says.
        /// </summary>
        public static string ReplaceAll(this string input, string[] oldValues, string[] newValues, StringComparison comparisonType)
        {
            string result = input;

            for (int i = 0; i < oldValues.Length; i++)
            {
                int index = result.IndexOf(oldValues[i], comparisonType);
                while (index >= 0)
                {
                    result = result.Substring(0, index) + newValues[i] + result.Substring(index + oldValues[i].Length);
                    index = result.IndexOf(oldValues[i], index + newValues[i].Length, comparisonType);
                }
            }

            return result;
        }
    }
}
