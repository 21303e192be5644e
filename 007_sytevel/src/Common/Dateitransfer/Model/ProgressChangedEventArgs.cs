/*
 * Event data for transfer progress, carrying the bytes read so far and the total length, both
 * fixed by the constructor through private setters.
 */
using System.ComponentModel;

namespace sytevel.Common.Dateitransfer.Model
{
    public class ProgressChangedEventArgs : System.EventArgs
    {

        public long BytesRead { get; private set; }
        public long Length{ get; private set; }

        public ProgressChangedEventArgs(long bytesRead, long length)
        {
            this.BytesRead = bytesRead;
            this.Length = length;
        }
    }
}
