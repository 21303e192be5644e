using System.IO;
using System.Reflection;

namespace sytevel.Common.Extensions
{
    public static class AssemblyLocationExtensions
    {
        /// <summary>
        /// The folder the assembly was loaded from.
        /// </summary>
        public static string GetDirectory(this Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }
    }
}
