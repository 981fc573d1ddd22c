using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using Model.Data.Sorter;

namespace Detectors
{
    /// <summary>
    /// Tells the kind of a file from its leading bytes through libmagic (Debian libmagic1).
    /// </summary>
    public class MagicDetector
    {
        private const int MAGIC_MIME_TYPE = 0x10;

        /// <summary>
        /// How many leading bytes are looked at.
        /// </summary>
        private const int HeaderSize = 65536;

        [DllImport("libmagic.so.1")]
        private static extern IntPtr magic_open(int flags);
        [DllImport("libmagic.so.1")]
        private static extern int magic_load(IntPtr cookie, string fileName);
        [DllImport("libmagic.so.1")]
        private static extern IntPtr magic_buffer(IntPtr cookie, byte[] buffer, UIntPtr length);
        [DllImport("libmagic.so.1")]
        private static extern void magic_close(IntPtr cookie);

        /// <summary>
        /// Reads the stream from its current position. Returns one entry covering the whole stream,
        /// or none when the kind is not one of the sorter categories.
        /// </summary>
        public List<DetectInfo> Check(Stream stream)
        {
            List<DetectInfo> result = new List<DetectInfo>();
            byte[] header = new byte[HeaderSize];
            int count = stream.Read(header, 0, header.Length);

            IntPtr cookie = magic_open(MAGIC_MIME_TYPE);
            try
            {
                if (magic_load(cookie, null) != 0)
                    return result;
                string mimeType = Marshal.PtrToStringAnsi(magic_buffer(cookie, header, (UIntPtr)count));
                CategoryType category = CategoryType.Undetected;
                if (mimeType == null)
                    return result;
                if (mimeType.StartsWith("image/"))
                    category = CategoryType.Pictures;
                else if (mimeType.StartsWith("audio/"))
                    category = CategoryType.Sounds;
                else if (mimeType.StartsWith("video/"))
                    category = CategoryType.Multimedia;
                if (category != CategoryType.Undetected)
                    result.Add(new DetectInfo(0, category, 0, (ulong)stream.Length));
            }
            finally
            {
                magic_close(cookie);
            }
            return result;
        }
    }
}
