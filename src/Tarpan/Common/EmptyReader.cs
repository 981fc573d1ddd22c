/*
 * An IReader with no data behind it. Every offset conversion returns 0, Length is 0, both read
 * methods return a new zero-length array and Close does nothing. Callers get consistent empty
 * answers wherever a reader is required.
 */
namespace Tarpan.Common
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text;
    using global::System.IO;

    public class EmptyReader : IReader
    {
        #region Constructors
        public EmptyReader()
        {
        }
        #endregion

        #region Methods
        public long ByteToChar(long byteOffset)
        {
            return 0;
        }

        public long CharToByteLast(long charOffset)
        {
            return 0;
        }

        public long Length
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Start and count are ignored, so out-of-range requests return an empty array rather than
        /// throwing.
        /// </summary>
        public byte[] ReadHex(long start, int count)
        {
            return new byte[0];
        }

        #endregion

        #region IReader Members

        public void Close()
        {
        }

        /// <summary>
        /// The setter discards the value, so Encoding reads "ASCII" even right after being assigned
        /// something else.
        /// </summary>
        public string Encoding { get { return "ASCII"; } set { } }

        public bool IsCompleteUTF16 { get { return false; } }

        #endregion

        #region IReader Members


        public long CharToByteFirst(long charOffset)
        {
            return 0;
        }

        #endregion

        #region IReader Members


        public byte[] Read(long start, int count)
        {
            return new byte[0];
        }

        #endregion
    }
}
