/*
 * Produces a folder path relative to a base path. toPath is passed through SubstringAfter with
 * fromPath, ignoring case, then one leading backslash is treated the same way and the file name is
 * cut off. The result is logged at debug level and returned.
 */
using NLog;
using sytevel.Common.Extensions;
using System;
using System.IO;

namespace sytevel.Common.Dateitransfer.Helpers
{
    public static class PathHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static string GetRelativePath(string fromPath, string toPath)
        {
            // An empty string is rejected with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(fromPath))
            {
                throw new ArgumentNullException(nameof(fromPath));
            }

            if (string.IsNullOrEmpty(toPath))
            {
                throw new ArgumentNullException(nameof(toPath));
            }


            string result = toPath.SubstringAfter(fromPath, StringComparison.OrdinalIgnoreCase);

            // Only a backslash is checked here, so a leading forward slash stays in the result.
            if (result.StartsWith(@"\"))
            {
                result = result.SubstringAfter(@"\", StringComparison.OrdinalIgnoreCase);
            }
             
            // Cuts off the file name, leaving the trailing separator; a path with only a file name
            // gives an empty string.
            result = result.Substring(0, result.Length - Path.GetFileName(result).Length);

            logger.Debug("fromPath: '{0}', toPath: '{1}', relativePath: '{2}'", fromPath, toPath, result);

            return result;
        }
    }
}
