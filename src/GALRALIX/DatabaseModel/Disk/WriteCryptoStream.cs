/*
 * A write-mode CryptoStream that encrypts everything written to it with AESEncryptTransform before
 * passing it on to the wrapped stream.
 */
using System.IO;
using System.Security.Cryptography;
using Foundation;
using GALRALIX.DatabaseModel.Database;
using System.Security;

namespace GALRALIX.DatabaseModel.Disk
{
    public class WriteCryptoStream : CryptoStream
    {
        public WriteCryptoStream(Stream stream)
            : base(stream, new AESEncryptTransform(), CryptoStreamMode.Write)
        {
        }
    }
}
