using System;

namespace sytevel.Core.bl.XPO.TZalravia.OF
{
    /// <summary>
    /// Byte helpers for stored OLE documents: signature search and unpacking of an Ole10Native
    /// stream (an embedded file packed by the OLE packager).
    /// </summary>
    internal static class ByteArrayExtensions
    {
        /// <summary>
        /// Up to count bytes from start; fewer when the data is shorter.
        /// </summary>
        public static byte[] CopyBytes(this byte[] data, int start, int count)
        {
            if (data == null || start >= data.Length)
                return new byte[0];
            var result = new byte[Math.Min(count, data.Length - start)];
            Array.Copy(data, start, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// Index of the first occurrence of the pattern given as hex digits, or null.
        /// </summary>
        public static int? IndexOfPattern(this byte[] data, string hexPattern)
        {
            var pattern = new byte[hexPattern.Length / 2];
            for (int i = 0; i < pattern.Length; i++)
                pattern[i] = Convert.ToByte(hexPattern.Substring(i * 2, 2), 16);

            for (int i = 0; data != null && i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return null;
        }

        /// <summary>
        /// The embedded file of an Ole10Native stream: total size (4 bytes), flags (2), label,
        /// source path (zero-terminated), two 4-byte words, temporary path (zero-terminated),
        /// data size (4) and the data.
        /// </summary>
        public static byte[] ExtractOle10Native(this byte[] data)
        {
            int position = 4 + 2;
            position = SkipZeroTerminated(data, position);
            position = SkipZeroTerminated(data, position);
            position += 8;
            position = SkipZeroTerminated(data, position);
            int size = BitConverter.ToInt32(data, position);
            position += 4;
            return data.CopyBytes(position, size);
        }

        private static int SkipZeroTerminated(byte[] data, int position)
        {
            while (data[position] != 0)
                position++;
            return position + 1;
        }
    }
}
