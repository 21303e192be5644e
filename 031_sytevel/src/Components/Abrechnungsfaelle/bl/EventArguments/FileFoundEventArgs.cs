/*
 * Event data holding the path of a found file, which is set only in the constructor.
 */
using System;

namespace sytevel.Components.Abrechnungsfaelle.bl.EventArguments
{
    public class FileFoundEventArgs : EventArgs
    {
        public string File { get; private set; }

        public FileFoundEventArgs(string file )
        {
            File = file;
        }
    }
}
