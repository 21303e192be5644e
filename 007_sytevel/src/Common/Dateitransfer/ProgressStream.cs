using System;
using System.IO;
using sytevel.Common.Dateitransfer.Model;

namespace sytevel.Common.Dateitransfer
{
    /// <summary>
    /// Read-only stream over a file that is sent to the service; every read reports the bytes read so far
    /// against the file's length through ProgressChanged. Disposing it disposes the file stream.
    /// </summary>
    public class ProgressStream : Stream
    {
        private readonly Stream stream;

        private long bytesRead;

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public ProgressStream(Stream stream)
        {
            this.stream = stream;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = stream.Read(buffer, offset, count);
            bytesRead += read;
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(bytesRead, stream.Length));
            return read;
        }

        public override bool CanRead => stream.CanRead;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => stream.Length;

        public override long Position
        {
            get { return stream.Position; }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                stream.Dispose();
            base.Dispose(disposing);
        }
    }
}
