using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für ein <see cref="T:System.IO.Stream"/>.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Kopiert eine <see cref="T:System.IO.Stream"/> und gibt sie zurück.
        /// </summary>
        /// <param name="stream">Zu kopierender <see cref="T:System.IO.Stream"/>.</param>
        /// <returns>Asynchron kopierter <see cref="T:System.IO.Stream"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> null Parameter.</exception>
        public static async Task<Stream> CopyAsync(this Stream stream)
        {
            if (stream == null)
            {
                throw new System.ArgumentNullException(nameof(stream));
            }

            Stream resultStream = new MemoryStream();
            // Seek throws NotSupportedException on streams that cannot seek.
            stream.Seek(0, SeekOrigin.Begin);
            await stream.CopyToAsync(resultStream).ConfigureAwait(false);

            // The copy is left positioned at its end; callers must reset Position before reading.
            return resultStream;
        }

        /// <summary>
        /// Kopiert eine <see cref="T:System.IO.Stream"/> und gibt sie zurück.
        /// </summary>
        /// <param name="stream">Zu kopierender <see cref="T:System.IO.Stream"/>.</param>
        /// <param name="cancellationToken"><see cref="T:System.Threading.CancellationToken"/>.</param>
        /// <returns>Asynchron kopierter <see cref="T:System.IO.Stream"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> null Parameter.</exception>
        public static async Task<Stream> CopyAsync(this Stream stream, CancellationToken cancellationToken)
        {
            if (stream == null)
            {
                throw new System.ArgumentNullException(nameof(stream));
            }

            Stream resultStream = new MemoryStream();
            stream.Seek(0, SeekOrigin.Begin);
            // 4096 is the copy buffer size; a cancelled token leaves a partly filled copy.
            await stream.CopyToAsync(resultStream, 4096, cancellationToken).ConfigureAwait(false);

            return resultStream;
        }
    }
}
