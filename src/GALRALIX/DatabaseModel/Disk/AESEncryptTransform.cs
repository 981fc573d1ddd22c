/*
 * Encrypts data in 16-byte blocks through the native Cryptor calls and plugs into .NET as an
 * ICryptoTransform: TransformBlock handles whole blocks, then one TransformFinalBlock call ends
 * the message. Every call chains from lastInitVector_, which TransformBlock refreshes and
 * TransformFinalBlock clears, so one instance carries one message at a time. The scratch buffers
 * and flags are instance state, so calls on one instance must not overlap.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace GALRALIX.DatabaseModel.Disk
{
    /// <summary>
    /// Implementation of symmetric AES algorithm 
    /// </summary>
    public class AESEncryptTransform : System.Security.Cryptography.ICryptoTransform
    {
        const int blockSize_ = 16;
        /// <summary>
        /// Holds the last ciphertext block of the current message and is passed to the native code
        /// as the initial vector of the next call.
        /// </summary>
        byte[] lastInitVector_ = new byte[16];
        /// <summary>
        /// Scratch buffers for the final block, reused on every TransformFinalBlock call.
        /// </summary>
        byte[] outTemp_ = new byte[16];
        byte[] inTemp_ = new byte[16];

        /// <summary>
        /// Stays true until a TransformBlock call in the current message, which lets
        /// TransformFinalBlock tell an empty message apart.
        /// </summary>
        bool firstTransform_ = true;

        public AESEncryptTransform()
        {
        }

        /// <summary>
        /// Reuse works because TransformFinalBlock resets the chaining state.
        /// </summary>
        public bool CanReuseTransform
        {
            get { return true; }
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

        #region Block Transform code

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            firstTransform_ = false;

            int outputCount = -1;

            // Only whole 16-byte blocks are accepted. Any remainder must go through
            // TransformFinalBlock.
            if (inputCount % InputBlockSize != 0 || inputCount == 0)
                throw new Exception("Invalid parameter inputCount");

            // Copying to offset 0 lets the native call read from srcOffset 0 whatever inputOffset
            // was.
            byte[] buffer = new byte[inputBuffer.Length];
            Array.Copy(inputBuffer, inputOffset, buffer, 0, inputCount);

            // Pinning keeps the garbage collector from moving the arrays while the native side
            // holds their addresses.
            GCHandle inPtrHdl = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            GCHandle outPtrHdl = GCHandle.Alloc(outputBuffer, GCHandleType.Pinned);

            try
            {
                IntPtr inPtr = inPtrHdl.AddrOfPinnedObject();
                IntPtr outPtr = outPtrHdl.AddrOfPinnedObject();

                outputCount = Cryptor.EncryptBlock(inPtr, 0, inputCount, outPtr, outputOffset, lastInitVector_);
            }
            catch (Exception)
            {
                
            }
            finally
            {
                inPtrHdl.Free();
                outPtrHdl.Free();
            }

            // If the native call throws, outputCount stays -1 and this check reports the failure.
            if (outputCount < 0)
                throw new Exception("EncryptBlock failed");

            // The last output block becomes the chaining vector for the next call.
            Array.Copy(outputBuffer, outputOffset + outputCount - OutputBlockSize, lastInitVector_, 0, lastInitVector_.Length);

            return outputCount;
        }

        #endregion

        #region Final Block Transform code

        /// <summary>
        /// Takes at most one block. The output buffer outTemp_ is 16 bytes, so a final output
        /// longer than one block would not fit.
        /// </summary>
        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            if (inputCount > InputBlockSize)
                throw new Exception("Invalid parameter inputCount");

            // An empty stream with no earlier blocks produces empty output and no padding block.
            if (inputCount == 0 && firstTransform_)
                return new byte[0];

            int outputCount = -1;

            GCHandle outPtrHdl = GCHandle.Alloc(outTemp_, GCHandleType.Pinned);
            GCHandle inPtrHdl = GCHandle.Alloc(inTemp_, GCHandleType.Pinned);            

            IntPtr outPtr, inPtr;
            try
            {
                outPtr = outPtrHdl.AddrOfPinnedObject();
                inPtr = inPtrHdl.AddrOfPinnedObject();

                // Only inputCount bytes are copied; the native call is told that count.
                Array.Copy(inputBuffer, inputOffset, inTemp_, 0, inputCount);

                outputCount = Cryptor.EncryptFinalBlock(inPtr, 0, inputCount, outPtr, 0, lastInitVector_);
            }
            finally
            {
                outPtrHdl.Free();
                inPtrHdl.Free();
            }

            if (outputCount < 0)
                throw new Exception("TransformFinalBlock failed");

            // Only outputCount bytes are kept, e.g. 16 when the native call returns 16.
            byte[] output = new byte[outputCount];
            Array.Copy(outTemp_, 0, output, 0, outputCount);

            // The next message starts again from a zero chaining vector.
            Array.Clear(lastInitVector_, 0, lastInitVector_.Length);
            firstTransform_ = true;

            return output;
        }
        #endregion

        /// <summary>
        /// Nothing to release: the pinned handles are freed within each call.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
