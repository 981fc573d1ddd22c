/*
 * Contract for a closable byte source that reads blocks by start and count and maps between
 * character and byte offsets under a settable encoding.
 */
using System.Text;

namespace Tarpan.Common
{
    public interface IReader
    {
        byte[] Read(long start, int count);
        byte[] ReadHex(long start, int count);
        void Close();
        long CharToByteFirst(long charOffset);
        long CharToByteLast(long charOffset);
        long ByteToChar(long byteOffset);
        long Length{get;}
        bool IsCompleteUTF16 { get; }
        string Encoding { get; set; }
    }
}
