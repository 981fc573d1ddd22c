using System.IO;
using System.Security.Cryptography;

namespace GALRALIX.DatabaseModel.Disk
{
    /// <summary>
    /// Reads back what WriteCryptoStream wrote: the inner stream is decrypted whole when the stream
    /// is made, so the result can be sought and has a length, as Value.Stream needs.
    /// </summary>
    public class ReadCryptoStream : MemoryStream
    {
        public ReadCryptoStream(Stream stream)
        {
            using (CryptoStream cryptoStream = new CryptoStream(stream, new AESDecryptTransform(), CryptoStreamMode.Read))
            {
                cryptoStream.CopyTo(this);
            }
            Position = 0;
        }
    }
}
