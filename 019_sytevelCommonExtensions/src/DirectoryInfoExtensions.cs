using System.IO;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für ein <see cref="System.IO.DirectoryInfo"/> Objekt.
    /// </summary>
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Kopiert eines oder alle Verzeichnisse innerhalb eines Verzeichnisses.
        /// </summary>
        /// <param name="sourceDirectoryInfo"><see cref="System.IO.DirectoryInfo"/></param>
        /// <param name="destinationDirectory">Das Zielverzeichnis.</param>
        /// <param name="recursive"><c>true</c> sollen alle Verzeichnisse mit kopiert werden, <c>false</c> nur die Verzeichnisse im Hauptverzeichnis.</param>
        public static void Copy(this System.IO.DirectoryInfo sourceDirectoryInfo, string destinationDirectory, bool recursive)
        {
            if (sourceDirectoryInfo == null)
            {
                throw new System.ArgumentNullException(nameof(sourceDirectoryInfo));
            }

            if (string.IsNullOrEmpty(destinationDirectory))
            {
                throw new System.ArgumentNullException(nameof(destinationDirectory));
            }

            if (!sourceDirectoryInfo.Exists)
            {
                throw new System.InvalidOperationException($"Das Quellverzeichnis '{sourceDirectoryInfo.FullName}' existiert nicht.");
            }

            // Subdirectories are listed before the destination is created, so a destination inside
            // the source is not picked up as a subdirectory on this level.
            var dirs = sourceDirectoryInfo.GetDirectories();

            if (!Directory.Exists(destinationDirectory))
            {
                // CreateDirectory also creates any missing parent folders of the destination.
                Directory.CreateDirectory(destinationDirectory);
            }

            var files = sourceDirectoryInfo.GetFiles();
            foreach (var file in files)
            {
                string temppath = Path.Combine(destinationDirectory, file.Name);
                // Overwrite is false, so copying onto a destination that already holds a file of
                // the same name throws IOException and leaves the files copied so far in place.
                file.CopyTo(temppath, false);
            }

            if (recursive)
            {
                // Only the list read before copying is walked; each subdirectory goes to a folder
                // of the same name under the destination.
                foreach (var subdir in dirs)
                {
                    string temppath = Path.Combine(destinationDirectory, subdir.Name);
                    Copy(subdir, temppath, recursive);
                }
            }
        }

        /// <summary>
        /// Liefert die Dateien des übergebenen Verzeichnis und aller Parent Verzeichnisse zurück.
        /// </summary>
        /// <param name="directoryInfo"><see cref="System.IO.DirectoryInfo"/></param>
        /// <param name="searchPattern">Suchmuster</param>
        /// <param name="recursive">
        /// <c>true</c> Dateien der übergeordneten Verzeichnisse inkludieren, falls keine Dateien in dem ursprungs Verzeichnis gefunden wurden, <c>false</c> es werden nur Dateien aus dem ursprungs Verzeichnis zurückgegeben.
        /// </param>
        /// <returns>Array von <see cref="T:System.IO.FileInfo"/></returns>
        public static System.IO.FileInfo[] GetFilesFromParent(this System.IO.DirectoryInfo directoryInfo, string searchPattern, bool recursive = true)
        {
            if (directoryInfo == null)
            {
                throw new System.ArgumentNullException(nameof(directoryInfo));
            }

            // Only the top level is searched here; the walk upward happens through Parent, not
            // through SearchOption.
            var fileInfoArray = directoryInfo.GetFiles(searchPattern, SearchOption.TopDirectoryOnly);
            if (fileInfoArray.Length == 0)
            {
                if (directoryInfo.Parent == null)
                {
                    // Reached only when no file matched in this directory and there is no parent,
                    // i.e. the search ran up to the root without a hit.
                    throw new FileNotFoundException("Es wurden keine Dateien die zum Suchbegriff passen gefunden.");
                }
                else
                {
                    if (recursive)
                    {
                        // Recursion climbs one level per call and stops at the first directory
                        // with a match, so files from nearer directories win over those higher up.
                        return GetFilesFromParent(directoryInfo.Parent, searchPattern, true);
                    }
                }
            }

            // With recursive false and no match, this returns an empty array instead of throwing.
            return fileInfoArray;
        }
    }
}
