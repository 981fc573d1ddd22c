using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Model.Data.Storage.Firebird;

namespace Model.Data.Firebird
{
	/// <summary>
	/// Input/Output stream for <see cref="Binary"/> data
	/// </summary>
	public class BinaryStream : Stream
	{
		/// <summary>
		/// Stream stats
		/// </summary>
		public enum State
		{
			Opened		//Stream opened
			, Closed	//Stream closed
			, Invalid	//Stream database error occured
		}
		
		public delegate void OnStreamClosingEventHandler(Stream stream);
		public event OnStreamClosingEventHandler StreamClosing;
		
		/// <summary>
		/// ID of the stored binary record. All chunk rows written by this stream are tied to it.
		/// </summary>
		protected int idBinary_ = -1;							//Binary data ID in database
		protected List<int> blockIds_ = new List<int>();		//Data id's in database which contents binary bytes
		protected StorageModel model_;							//database model
		protected Binary.AccessMode mode_;						//access mode
		protected byte[] currentBuffer_;						//active data chunk
		/// <summary>
		/// Chunk size in bytes. It defaults to 1048576 (1 MB) and in read mode is taken from the
		/// first stored chunk when there is more than one.
		/// </summary>
		protected int blockSize_;								//size of data chunks
		protected int activeBlockIndex_;						//active data chunk index
		protected int activeBlockPosition_;						//stream pointer position in active data chunk
		protected long cachedLength_;							//cached stream length
		protected State state_ = State.Closed;					//stream state
		protected Dictionary<int, byte[]> cashBuffer_;			//cashed data chunks
		protected Queue<int> cashBufferIndexes_;				//indexes or data chunks that are cashed		
		protected int maxCashBufferSize_;						//max cashed data chunks
		/// <summary>
		/// Upper limit for the cache size requested in the constructor. With 1 MB chunks, 128
		/// entries hold at most about 128 MB.
		/// </summary>
		protected uint maxCashSize_ = 128;						//max data cashed size (1 MB = 1 chunk)
		
		#region Constructors
		
		/// <summary>
		/// Default and only public binary constructor
		/// </summary>
		/// <param name="model">Database model</param>
		/// <param name="idBinary">Binary data ID</param>
		/// <param name="mode">Binary I/O mode</param>
		public BinaryStream(StorageModel model, int idBinary, Binary.AccessMode mode)
		{
			idBinary_ = idBinary;
			mode_ = mode;
			// Each full chunk is written as one row once 1048576 bytes have been buffered.
			blockSize_ = 1048576;
			activeBlockPosition_ = 0;
			activeBlockIndex_ = 0;
			cachedLength_ = 0;
			model_ = model;
			state_ = State.Opened;

			// for read binary stream
			if (mode_ == Binary.AccessMode.Read)
			{
				blockIds_ = GetDataIds(idBinary_);
				if (blockIds_.Count == 0)
				{
					currentBuffer_ = new byte[0];
				}
				else
				{
					currentBuffer_ = GetDataArray(blockIds_[0]);
					// Every chunk except the last is full, so the first chunk's length gives the
					// real chunk size for position math. With a single chunk that chunk may be
					// short, so the default is kept.
					if (blockIds_.Count > 1)
						blockSize_ = currentBuffer_.Length;
				}
			}
			else // write or append
			{
				//clean binary firstly on write mode
				if (mode_ == Binary.AccessMode.Write && !(this is SorterItemtStream))
					FirebirdCaseWrapper.CleanBinary(model_, idBinary_);
				//allocate block
				currentBuffer_ = new byte[blockSize_];
			}
			
			// A database save closes the stream, which flushes the last partial chunk before the
			// file is written.
			model_.DatabaseSaving += Model_DatabaseSaving;
		}

        protected virtual List<int> GetDataIds(int itemID)
        {
            return FirebirdCaseWrapper.GetDataIds(model_, itemID);
        }
		
		protected virtual byte[] GetDataArray(int idData)
		{
			// maxCashBufferSize_ stays 0 unless the cache-size constructor got a non-zero size, so
			// the cache dictionaries are only touched when they exist.
			if (maxCashBufferSize_ > 0)
				return GetDataFromCash(idData);
			else
				return FirebirdCaseWrapper.GetDataArray(model_, idData);
		}
		
		/// <summary>
		/// Feeds each chunk to the running hash before storing it. The final chunk finishes the
		/// hash and saves it on the binary, so chunks must be added strictly in order.
		/// </summary>
		protected virtual int AddData(byte[] data, bool lastRecord)
		{
			string hash = "";
			// The buffer is pinned so the hash manager can read it through a raw pointer. The
			// handle is freed before the database insert.
			GCHandle gcHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				IntPtr pointer = gcHandle.AddrOfPinnedObject();
				
				if (lastRecord)
				{
					model_.Services.HashManager.Finalize(pointer, data.GetLength(0), out hash);
					FirebirdCaseWrapper.SetBinaryHash(model_, idBinary_, hash);
				}
				else
				{
					model_.Services.HashManager.Update(pointer, data.GetLength(0));
				}
			}
			finally
			{
				gcHandle.Free();
			}
			
			return FirebirdCaseWrapper.AddData(model_, idBinary_, DataType.BinaryData, data, DataCryptType.Crypt_Full_Final);
		}
		
		#endregion
		
		#region Cash
		
		/// <summary>
		/// Get data chunk from stream cash, add to cash if its doesn't exists
		/// </summary>
		/// <param name="idData">ID of block</param>
		/// <returns>Data chunk's bytes of requested block</returns>
		private byte[] GetDataFromCash(int idData)
		{
			if (!cashBuffer_.ContainsKey(idData))
			{
				byte[] bytes = FirebirdCaseWrapper.GetDataArray(model_, idData);
				SetDataToCash(bytes, idData);
			}
			return cashBuffer_[idData];
		}
		
		/// <summary>
		/// Add data chunk to cash
		/// </summary>
		/// <param name="data">Data chunk bytes</param>
		/// <param name="idData">Data chunk block ID</param>
		private void SetDataToCash(byte[] data, int idData)
		{
			int oldIdBlock;
			// First-in-first-out eviction. The oldest inserted chunk is dropped, whether or not it
			// was read recently.
			if (cashBuffer_.Count >= maxCashBufferSize_)
			{
				oldIdBlock = cashBufferIndexes_.Dequeue();
				cashBuffer_.Remove(oldIdBlock);
			}
			// A private copy is stored because the caller's buffer, such as the write buffer, is
			// reused and overwritten for the next chunk.
			byte[] dataBytes = new byte[data.Length];
			Buffer.BlockCopy(data, 0, dataBytes, 0, data.Length);
			cashBuffer_.Add(idData, dataBytes);
			cashBufferIndexes_.Enqueue(idData);
		}
		
		#endregion
		
		private void OnStreamClosing(Stream stream)
		{
			if (StreamClosing != null)
				StreamClosing.Invoke(stream);
		}
		
		private void Model_DatabaseSaving(string filename)
		{
			Close();
		}
		
		public int BlockSize
		{
			get{ return blockSize_; }
		}
		
		public bool IsValid
		{
			get{ return state_ != State.Invalid; }
		}
			
		/// <summary>
		/// Provides direct access to mode flag
		/// </summary>
		public Binary.AccessMode ModeFlag
		{
			get{ return mode_; }
		}
			
		public bool IsEmpty
		{
			get{ return blockIds_.Count == 0; }
		}
			
		/// <summary>
		/// Reopen existed stream with other access mode
		/// </summary>
		/// <param name="mode">New opened stream access mode</param>
		public void Open(Binary.AccessMode mode)
		{
			// Reopening with the same mode does nothing. Any other mode needs a closed stream: reading
			// rewinds to the start, writing starts a fresh chunk (Write first cleans the stored ones,
			// as a new write stream does). Append is refused on stored content, as the factory
			// refuses it.
			if (mode_ != mode)
			{
				if (state_ != State.Closed)
					throw new Exception("Can't reopen not closed stream!");
				if (mode == Binary.AccessMode.Append && !IsEmpty)
					throw new NotImplementedException("Error! Can't append data to existed binary!");

				mode_ = mode;
				state_ = State.Opened;
				if (CanSeek)
					Seek(0, SeekOrigin.Begin);
				else
				{
					if (mode_ == Binary.AccessMode.Write && !(this is SorterItemtStream))
					{
						FirebirdCaseWrapper.CleanBinary(model_, idBinary_);
						blockIds_.Clear();
					}
					currentBuffer_ = new byte[blockSize_];
					activeBlockIndex_ = blockIds_.Count;
					activeBlockPosition_ = 0;
					cachedLength_ = 0;
					model_.DatabaseSaving += Model_DatabaseSaving;
				}
			}
		}
			
		/// <summary>
		/// Copies all stream state, including a fresh copy of the active buffer, block list and
		/// cache, so the two streams can move independently.
		/// </summary>
		public void CopyTo(BinaryStream stream)
		{
			stream.model_ = model_;
			stream.mode_ = mode_;
			stream.idBinary_ = idBinary_;
			stream.blockIds_ = new List<int>(blockIds_);
			stream.currentBuffer_ = new byte[currentBuffer_.GetLength(0)];
			currentBuffer_.CopyTo(stream.currentBuffer_, 0);
			stream.blockSize_ = blockSize_;
			stream.activeBlockIndex_ = activeBlockIndex_;
			stream.activeBlockPosition_ = activeBlockPosition_;
			stream.cachedLength_ = cachedLength_;
			stream.state_ = state_;
			stream.cashBuffer_ = (cashBuffer_ != null) ? new Dictionary<int,byte[]>(cashBuffer_) : null;
			stream.cashBufferIndexes_ = (cashBufferIndexes_ != null) ? new Queue<int>(cashBufferIndexes_) : null;
			stream.maxCashBufferSize_ = maxCashBufferSize_;
		}
		
		public BinaryStream(StorageModel model, int idBinary, Binary.AccessMode mode, uint cashSize) : this(model, idBinary, mode)
		{
			if (cashSize > 0)
			{
				// Example: a cashSize of 500 is clamped to 128 chunks, and a cashSize of 32 gives
				// 32 chunks.
				maxCashBufferSize_ = (int)((cashSize > maxCashSize_) ? maxCashSize_ : cashSize);
				cashBuffer_ = new Dictionary<int, byte[]>(maxCashBufferSize_);
				cashBufferIndexes_ = new Queue<int>(maxCashBufferSize_);
			}
		}
		
		public BinaryStream(BinaryStream stream)
		{
			stream.CopyTo(this);
			// The copy subscribes separately, so each copy is closed on a database save.
			model_.DatabaseSaving += Model_DatabaseSaving;
		}
		
		#region Stream methods and properties impelementation
		
		public override bool CanRead
		{
			get { return (state_ == State.Opened) && (mode_ == Binary.AccessMode.Read); }
		}
		
		public override bool CanSeek
		{
			get { return (state_ == State.Opened) && (mode_ == Binary.AccessMode.Read); }
		}
		
		public override bool CanWrite
		{
			get
			{
				return (state_ == State.Opened) &&
                    ((mode_ == Binary.AccessMode.Append) || (mode_ == Binary.AccessMode.Write));
			}
		}
		
		public override void Flush()
		{
		}
			
		/// <summary>
		/// Method for close binary and write last data chunk
		/// </summary>
		public override void Close()
		{
            try
            {
                // Only writable open streams store the tail. An empty tail (position 0) is still
                // added as a zero-length last record, so the hash is always finalised.
                if (state_ == State.Opened && CanWrite)
                {
                    byte[] lastBlock = new byte[activeBlockPosition_];
                    Buffer.BlockCopy(currentBuffer_, 0, lastBlock, 0, activeBlockPosition_);
                    int lastRecordID = AddData(lastBlock, true);
                    if (maxCashBufferSize_ > 0 && !cashBuffer_.ContainsKey(lastRecordID))
                        SetDataToCash(lastBlock, lastRecordID);
                    blockIds_.Add(lastRecordID);
                    activeBlockIndex_++;
                    activeBlockPosition_ = 0;
                }
                // An Invalid state is kept so IsValid still reports the earlier write failure
                // after Close.
                if (state_ != State.Invalid)
                    state_ = State.Closed;
            }
            catch (FirebirdSql.Data.FirebirdClient.FbException e)
            {
                state_ = State.Invalid;
                throw new System.IO.IOException(e.Message, e);
            }
            finally
            {
                // The cleanup runs even when the final write fails. The stream is unsubscribed,
                // listeners are notified and the large buffer is released.
                model_.DatabaseSaving -= Model_DatabaseSaving;
                OnStreamClosing(this);
                currentBuffer_ = new byte[1]; // free stream buffer
            }
		}
		
		public override long Length
		{
			get
			{
				// While writing, the length equals the number of bytes written so far.
				if (CanWrite)
					return Position;
				
				if (blockIds_.Count == 0)
					return 0;
				
				// A cached value of 0 is treated as "not computed". A stream whose content is
				// empty is recomputed on every call.
				if (cachedLength_ == 0)
				{
					if (activeBlockIndex_ == (blockIds_.Count - 1))
						cachedLength_ = (long)(blockIds_.Count - 1) * blockSize_ + currentBuffer_.Length;
					else
					{									
						byte[] data = GetDataArray(blockIds_[blockIds_.Count - 1]);
						cachedLength_ = (long)(blockIds_.Count - 1) * blockSize_ + data.Length;
					}
				}
				return cachedLength_;
			}
		}
		
		public override long Position
		{
			// Example: block 2 at offset 10 with 1 MB blocks gives 2097162.
			get { return (long)activeBlockIndex_ * blockSize_ + activeBlockPosition_; }
			set 
			{
				if (!CanSeek)
					throw new Exception("Invalid file mode");
				
				//dummy seek on empty binary
				if (blockIds_.Count == 0)
					return;
					
				if (value < 0)
				{
					Position = 0;
					return;
				}
					
				//if offset after binary data length - set position equal length
				if (value >= Length)
				{
					int newIndex = blockIds_.Count - 1;
					byte[] bytes = GetDataArray(blockIds_[newIndex]);
					
					currentBuffer_ = bytes;
					activeBlockIndex_ = newIndex;
					activeBlockPosition_ = currentBuffer_.Length;
					return;
				}
				
				// Relies on every chunk except the last being exactly blockSize_ long.
				int blockIndex = (int)(value / blockSize_);
				int blockOffset = (int)(value % blockSize_);

				if (blockIndex == activeBlockIndex_)
				{
					activeBlockPosition_ = blockOffset;
				}
				else
				{
					byte[] bytes = GetDataArray(blockIds_[blockIndex]);
					currentBuffer_ = bytes;
					activeBlockPosition_ = blockOffset;
					activeBlockIndex_ = blockIndex;
				}
			}
		}
		
		public override int Read(byte[] buffer, int offset, int count)
		{
            if (state_ == State.Closed)
                return 0;
				
			if (!CanRead)
				throw new Exception("Invalid file mode");
			
			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset", "Argument Out Of Range Need NonNegNum");

			if (count < 0)
				throw new ArgumentOutOfRangeException("count", "Argument Out Of Range Need NonNegNum");

			if (count == 0)
				return 0;

			if (buffer.Length - offset < count)
				throw new ArgumentException("Argument Invalid OffLen");

			int needCopyCount = count;
			int offsetDestinationBuffer = offset;
			while(needCopyCount != 0)
			{
				// data from single block read
				if ((currentBuffer_.Length - activeBlockPosition_) >= needCopyCount)
				{
					Buffer.BlockCopy(currentBuffer_, activeBlockPosition_, buffer, offsetDestinationBuffer, needCopyCount);
					activeBlockPosition_ += needCopyCount;
					needCopyCount -= needCopyCount;
				}
				else // data should be joined from several database blocks
				{
					int lastCopiedCount = currentBuffer_.Length - activeBlockPosition_;
					// This is never negative when the position is inside the chunk. The check
					// guards against a position set past the buffer end.
					if (lastCopiedCount < 0)
						return 0;

					Buffer.BlockCopy(currentBuffer_, activeBlockPosition_, buffer, offsetDestinationBuffer, lastCopiedCount);
					offsetDestinationBuffer += (currentBuffer_.Length - activeBlockPosition_);	// set new offset to destination buffer
					needCopyCount -= (currentBuffer_.Length - activeBlockPosition_);			// update count of written bytes to buffer
					activeBlockPosition_ += (currentBuffer_.Length - activeBlockPosition_);		// set new active position in current block buffer

					if (activeBlockIndex_ < blockIds_.Count - 1)
					{
						// load next data block

						activeBlockIndex_++;
						activeBlockPosition_ = 0;
						currentBuffer_ = GetDataArray(blockIds_[activeBlockIndex_]);
					}
					else
					{
						// At the last chunk a short count is returned. This is the number of bytes
						// actually copied, and 0 signals end of stream.
						return count - needCopyCount;
					}
				}
			}
			return count;
		}
		
		public override long Seek(long offset, SeekOrigin origin)
		{
			if (!CanSeek)
				throw new Exception("Invalid file mode");
				
			if (origin == SeekOrigin.Begin)
			{
				Position = offset;
			}
			else if (origin == SeekOrigin.Current)
			{
				Position += offset;
			}
			else
			{
				// Position clamps the target, so negative results become 0 and results past the
				// end become Length.
				Position = Length + offset;
			}
			return Position;
		}
		
		public override void SetLength(long value)
		{
			throw new NotSupportedException("The method or operation is not supported.");
		}
		
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (!CanWrite)
				throw new Exception("Invalid file mode");

			int needCopyCount = count;
			int offsetSourceBuffer = offset;
			// Each time the 1 MB buffer fills, it is stored as one chunk and the fill restarts at
			// 0. The remainder stays buffered until the next fill or Close.
			while(needCopyCount != 0)
			{
				// up to database - do not make binary data more then 1 MB.
				// 1 MB == 1024 * 1024 == 1048576
				if ((currentBuffer_.Length - activeBlockPosition_) >= needCopyCount)
				{
					Buffer.BlockCopy(buffer, offsetSourceBuffer, currentBuffer_, activeBlockPosition_, needCopyCount);
					activeBlockPosition_ += needCopyCount;
					needCopyCount -= needCopyCount;
				}
				else
				{
					Buffer.BlockCopy(buffer, offsetSourceBuffer, currentBuffer_, activeBlockPosition_, currentBuffer_.Length - activeBlockPosition_);
					offsetSourceBuffer += (currentBuffer_.Length - activeBlockPosition_);			//set new offset to copy
					needCopyCount -= (currentBuffer_.Length - activeBlockPosition_);				//update count of written bytes to buffer
					int lastRecordID = -1;
					try
					{
						lastRecordID = AddData(currentBuffer_, false);
					}
					catch (FirebirdSql.Data.FirebirdClient.FbException)
					{
                        // After a failed insert the stream is Invalid, so Close will not try to
                        // store the tail and keeps the Invalid state.
                        state_ = State.Invalid;
                        throw; // do not continue parrent function execution flow
					}
					
					// this fixes binary stream  writing cash issue when stream being closed and reopened
					if (maxCashBufferSize_ > 0 && blockIds_.Count == 0 && !cashBuffer_.ContainsKey(lastRecordID))
						SetDataToCash(currentBuffer_, lastRecordID);
					
					blockIds_.Add(lastRecordID);
					activeBlockIndex_++;
					activeBlockPosition_ = 0;
				}
			}
		}
		
		#endregion
	}
}
