/*
 * Used by ReadCryptoStream through a CryptoStream: any number of TransformBlock calls, then one
 * TransformFinalBlock. TransformBlock joins the held-back block with the new input and decrypts
 * all but the last 16 bytes through Cryptor. TransformFinalBlock decrypts what is left with the
 * final Cryptor call, whose result may be shorter than its input.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace GALRALIX.DatabaseModel.Disk
{
    /// <summary>
    /// Decrypting counterpart of AESEncryptTransform: CBC from a zero IV, the IV chained from the
    /// last cipher block of each call. The last cipher block is held back, because it carries the
    /// padding that only the final call removes.
    /// </summary>
    public class AESDecryptTransform : System.Security.Cryptography.ICryptoTransform
    {
        const int blockSize_ = 16;
        /// <summary>
        /// IV handed to Cryptor on the next Decrypt; after each TransformBlock it becomes the last
        /// cipher block that call decrypted.
        /// </summary>
        byte[] lastInitVector_ = new byte[16];
        byte[] lastBlock_ = new byte[0];

        public AESDecryptTransform()
        {
        }

        public bool CanReuseTransform
        {
            // TransformFinalBlock empties lastBlock_ but leaves the IV as chained, so one instance
            // serves one stream only.
            get { return false; }
        }

        public bool CanTransformMultipleBlocks
        {
            get { return true; }
        }

        public int InputBlockSize
        {
            get { return blockSize_; }
        }

        public int OutputBlockSize
        {
            get { return blockSize_; }
        }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            if (inputCount % InputBlockSize != 0 || inputCount == 0)
                throw new Exception("Invalid parameter inputCount");

            byte[] data = new byte[lastBlock_.Length + inputCount];
            Array.Copy(lastBlock_, data, lastBlock_.Length);
            Array.Copy(inputBuffer, inputOffset, data, lastBlock_.Length, inputCount);

            // Example: 16 held bytes plus 32 new make 48, so count is 32; the first 32 bytes are
            // decrypted and the last 16 are held back. A first call of 16 bytes gives count 0 and
            // no output.
            int count = data.Length - blockSize_;
            lastBlock_ = new byte[blockSize_];
            Array.Copy(data, count, lastBlock_, 0, blockSize_);
            if (count == 0)
                return 0;

            int outputCount = Decrypt(data, count, outputBuffer, outputOffset, false);
            if (outputCount < 0)
                throw new Exception("DecryptBlock failed");

            // Runs after Decrypt, which still needs the old IV; data[count-16, count) is the last
            // block just decrypted, and it is the IV of the held-back block.
            Array.Copy(data, count - blockSize_, lastInitVector_, 0, blockSize_);
            return outputCount;
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            byte[] data = new byte[lastBlock_.Length + inputCount];
            Array.Copy(lastBlock_, data, lastBlock_.Length);
            Array.Copy(inputBuffer, inputOffset, data, lastBlock_.Length, inputCount);
            lastBlock_ = new byte[0];

            // Nothing was ever written: no padding block either.
            if (data.Length == 0)
                return data;

            byte[] outTemp = new byte[data.Length];
            int outputCount = Decrypt(data, data.Length, outTemp, 0, true);
            if (outputCount < 0)
                throw new Exception("TransformFinalBlock failed");

            byte[] output = new byte[outputCount];
            Array.Copy(outTemp, output, outputCount);
            return output;
        }

        /// <summary>
        /// Pins both arrays so the addresses given to Cryptor stay fixed; the finally frees the
        /// handles even when Cryptor throws.
        /// </summary>
        private int Decrypt(byte[] input, int inputCount, byte[] output, int outputOffset, bool final)
        {
            GCHandle inPtrHdl = GCHandle.Alloc(input, GCHandleType.Pinned);
            GCHandle outPtrHdl = GCHandle.Alloc(output, GCHandleType.Pinned);
            try
            {
                IntPtr inPtr = inPtrHdl.AddrOfPinnedObject();
                IntPtr outPtr = outPtrHdl.AddrOfPinnedObject();

                if (final)
                    return Cryptor.DecryptFinalBlock(inPtr, 0, inputCount, outPtr, outputOffset, lastInitVector_);
                return Cryptor.DecryptBlock(inPtr, 0, inputCount, outPtr, outputOffset, lastInitVector_);
            }
            finally
            {
                inPtrHdl.Free();
                outPtrHdl.Free();
            }
        }

        public void Dispose()
        {
        }
    }
}
