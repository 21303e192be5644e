using System;

namespace sytevel.Core.bl.XPO.TZalravia.Storage
{
    /// <summary>
    /// Handles a document as a local work file.
    /// </summary>
    public interface IFileControl
    {
        /// <summary>
        /// Gets or sets the open document window caption.
        /// </summary>
        /// <value>The caption.</value>
        string Caption { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IFileControl"/> is readonly.
        /// </summary>
        /// <value><c>true</c> if readonly; otherwise, <c>false</c>.</value>
        bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets the date and time the file was last written to.
        /// </summary>
        /// <value>The last modified.</value>
        DateTime LastModified { get; }

        /// <summary>
        /// Gets the name of the saved work file.
        /// </summary>
        /// <value>The name of the work file.</value>
        string WorkFile { get; }

        /// <summary>
        /// Gets the work files extension.
        /// </summary>
        /// <value>The work file extension.</value>
        string WorkFileExtension { get; }

        /// <summary>
        /// Opens the work file with the current active application.
        /// </summary>
        void Open();

        /// <summary>
        /// Saves a new work file from an existing disk based file.
        /// </summary>
        /// <param name="fileName">fileName that provides the data for the work file</param>
        /// <param name="showDocument">flag indicates that the document should be opened</param>
        bool CreateFromFile(string fileName, bool showDocument = true);

        /// <summary>
        /// Saves a new work file from a template file.
        /// </summary>
        /// <param name="fileName">fileName of the template that provides the data for the work file</param>
        /// <param name="showDocument">flag indicates that the document should be opened</param>
        bool CreateFromTemplate(string fileName, bool showDocument = true);

        /// <summary>
        /// Saves the work file back to the disk.
        /// </summary>
        bool Save();

        /// <summary>
        /// Closes this instance and removes the work file.
        /// </summary>
        bool Close();
    }
}
