/*
 * Lets native code in BinaryStream.dll read and seek a managed System.IO.Stream through callbacks.
 * The constructor fills a CallBacks struct with delegates bound to this instance's private Read,
 * Seek, Pos, Length and Bool methods, passes it to ctor_BinaryStream, and keeps the returned
 * native handle. NativeStream exposes that handle, and calls made through it land back in the
 * wrapped csStream_. Dispose destroys the native object and drops the managed reference, and the
 * finalizer also calls Dispose if the caller never did.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using SessionsWrapper;

namespace GALRALIX.DatabaseModel.Database
{
    public class BinaryStream : SessionsWrapper.IStream, IDisposable, ICloneable
    {
        // ------------------- import from C++ ------------------------
        [DllImport("BinaryStream.dll")]
        private static extern IntPtr ctor_BinaryStream( CallBacks cBs );

        [DllImport("BinaryStream.dll")]
        private static extern void dtor_BinaryStream( IntPtr stream );

        // -------------------- Attributes ----------------------------
        IntPtr nativeStream_;
        System.IO.Stream csStream_;
        /// <summary>
        /// Holding the struct in a field keeps its delegates reachable for as long as this object
        /// lives, so the garbage collector cannot reclaim them while native code may still call
        /// them.
        /// </summary>
        CallBacks cBs_;

        // --------------- Constructors & Destructor ------------------
        public BinaryStream( System.IO.Stream stream )
        {
            csStream_ = stream;

            cBs_ = new CallBacks();

            cBs_.readHandler = new CallBacks.ReadEventHandler( this.Read );
            cBs_.seekHandler = new CallBacks.SeekEventHandler( this.Seek );
            cBs_.posHandler = new CallBacks.PosEventHandler( this.Pos );
            cBs_.lengthHandler = new CallBacks.LengthEventHandler( this.Length );
            cBs_.boolHandler = new CallBacks.BoolEventHandler( this.Bool );

            // cBs_ must be fully populated before this call, because the struct is marshalled by
            // value and the native side only sees the delegates present at this moment.
            nativeStream_ = ctor_BinaryStream( cBs_ );
        }

        // -------------------- Properties ----------------------------
        /// <summary>
        /// Gets native stream (represented by C++ object)
        /// </summary>
        public IntPtr NativeStream
        {
            get { return nativeStream_; }
        }

        /// <summary>
        /// Gets C# stream class
        /// </summary>
        public System.IO.Stream CsStream
        {
            get { return csStream_; }
        }

        // ---------------------- Methods -----------------------------
        private int Read( IntPtr buffer, int size, ref Int32 readed )
        {

            byte[] byteBuf = new byte[size];

            // readed receives the number of bytes the managed stream actually returned. Near the
            // end of the stream this can be smaller than size, for example 100 when size is 4096
            // and 100 bytes remain. The same count is also the return value.
            readed = csStream_.Read( byteBuf, 0, size );
            if( size != 0 )
            {
                System.Runtime.InteropServices.Marshal.Copy( byteBuf, 0, buffer, size );
            }

            return readed;
        }

        private int Seek( int from, Int64 offset )
        {
            // from is matched against the numeric SeekOrigin values (Begin 0, Current 1, End 2).
            // The new position is returned narrowed to int, and any other value of from throws.
            if( from == (int)System.IO.SeekOrigin.Begin )
            {
                return (int)csStream_.Seek( offset, SeekOrigin.Begin );
            }
            if( from == (int)System.IO.SeekOrigin.Current )
            {
                return (int)csStream_.Seek( offset, SeekOrigin.Current );
            }
            if( from == (int)System.IO.SeekOrigin.End )
            {
                return (int)csStream_.Seek( offset, SeekOrigin.End );
            }
            throw new Exception( "[ERROR]: Illegal parameter from in Seek function." );
        }

        private Int64 Pos()
        {
            return csStream_.Position;
        }

        private Int64 Length()
        {
            return csStream_.Length;
        }

        private bool Bool()
        {
            // Reports whether data remains, for example position 10 with length 10 gives false.
            return Pos() < Length();
        }

        // ---------------- Interface Implementation ------------------
        public void Dispose()
        {
            lock( this )
            {
                // Zeroing the handle after destruction makes later calls skip this block, so
                // running Dispose and then the finalizer destroys the native object only once.
                if( nativeStream_ != IntPtr.Zero )
                {
                    dtor_BinaryStream( nativeStream_ );
                    nativeStream_ = IntPtr.Zero;
                }

                if( csStream_ != null )
                {
                    csStream_ = null;
                }
            }
        }

        ~BinaryStream()
        {
            Dispose();
        }

        public object Clone()
        {
            // Creates a second native object over the same managed stream, so both clones share
            // one stream position.
            return new BinaryStream( csStream_ );
        }

        #region Nested type: CallBacks

        /// <summary>
        /// Passed to native code with the default sequential layout, so the fields reach the native
        /// side in declaration order and reordering them changes which callback it invokes.
        /// </summary>
        public struct CallBacks
        {
            public ReadEventHandler readHandler;
            public SeekEventHandler seekHandler;
            public PosEventHandler posHandler;
            public LengthEventHandler lengthHandler;
            public BoolEventHandler boolHandler;

            #region Nested type: BoolEventHandler

            public delegate bool BoolEventHandler();

            #endregion

            #region Nested type: LengthEventHandler

            public delegate long LengthEventHandler();

            #endregion

            #region Nested type: PosEventHandler

            public delegate long PosEventHandler();

            #endregion

            #region Nested type: ReadEventHandler

            public delegate int ReadEventHandler( IntPtr buffer, int size, ref Int32 readed );

            #endregion

            #region Nested type: SeekEventHandler

            public delegate int SeekEventHandler( int from, long offset );

            #endregion
        }

        #endregion
    }
}
