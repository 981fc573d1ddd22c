using System;
using System.IO;
using System.Runtime.CompilerServices;
using Model.Data;

namespace GALRALIX.DatabaseModel.Disk.LDOStorage
{
	/// <summary>
	/// Класс реализует поток.
	/// </summary>
	public class Stream : System.IO.Stream
	{
		/// <summary>
		/// Делегат функции реакции на событие закрытия потока.
		/// </summary>
		/// <param name="stream">Поток, отправивший событие.</param>
		public delegate void ClosedEventHandler(Stream stream);
		
		
		/// <summary>
		/// Событие <c>Stream.Closed</c> происходит, когда поток закрывается.
		/// </summary>
		public event ClosedEventHandler Closed;

		
		/// <summary>
		/// Перечислимый тип режимов работы потока.
		/// </summary>
		public enum Mode
		{
			ReadMode = 0,
			WriteMode = 1
		}

		/// <summary>
		/// Each sub-stream starts with this header at its offset; the body follows at offset +
		/// FullLength.
		/// </summary>
		private StreamMD meta_ = new StreamMD();
		private Mode mode_;
		private Storage parent_;
		private long basePosition_;
		private long thisPosition_;


		/// <summary>
		/// Конструктор класса.
		/// </summary>
		/// <param name="parent">Объект класса Storage, содержащий поток.</param>
		/// <param name="mode">Режим работы потока.</param>
		/// <param name="offset">Смещение в байтах относительно начала файла.</param>
		public Stream(Storage parent, Mode mode, long offset)
		{
			parent_ = parent;
			// All sub-streams of a Storage share one BaseStream, so every access runs under its
			// lock and each stream keeps its own thisPosition_.
			lock (parent_.BaseStream)
			{
				mode_ = mode;

				parent_.BaseStream.Position = offset;
				// In write mode the header is written now to reserve its space; Close overwrites
				// it once the final length is known.
				if (mode_ == Mode.ReadMode) meta_.Load(parent.BaseStream);
				else meta_.Save(parent.BaseStream);

				// Example: offset 1000 and the 12-byte header put the body start, Position 0, at
				// 1012.
				basePosition_ = offset + meta_.FullLength;
				thisPosition_ = basePosition_;
				parent_.BaseStream.Position = basePosition_;
			}
		}

		
		/// <summary>
		/// Свойство разрешает чтение потока.
		/// </summary>
		public override bool CanRead
		{
			get { return mode_ == Mode.ReadMode; }
		}
		
		/// <summary>
		/// Свойство разрешает смещаться в потоке.
		/// </summary>
		public override bool CanSeek
		{
			get { return mode_ == Mode.ReadMode; }
		}
		
		/// <summary>
		/// Свойство разрешает запись в поток.
		/// </summary>
		public override bool CanWrite 
		{
			get { return mode_ == Mode.WriteMode; }
		}
		
		/// <summary>
		/// Длина потока в байтах.
		/// </summary>
		public override long Length 
		{
			get { return meta_.StreamLength; }
		}
		
		/// <summary>
		/// Позиция в системе, то есть смещение в байтах от начала тела потока.
		/// </summary>
		public override long Position 
		{
			get { return thisPosition_ - basePosition_; }
			set { Seek(value, SeekOrigin.Begin); }
		}

		/// <summary>
		/// Смещение в байтах от начала файла до начала тела потока.
		/// </summary>
		public long StreamOffset
		{
			// Recovers the offset given to the constructor: 1012 - 12 = 1000 in the example above.
			get { return basePosition_ - meta_.FullLength; }
		}


		/// <summary>
		/// Метод очищает любые буферы в потоке и вызывает запись любых данных буферов в файл.
		/// </summary>
		public override void Flush()
		{
			lock (parent_.BaseStream)
			{
				parent_.BaseStream.Flush();
			}
		}

		/// <summary>
		/// Метод устанавливает длину текущего потока.
		/// </summary>
		/// <param name="value">Новое значение длины потока, в байтах.</param>
		public override void SetLength(long value)
		{
			if (mode_ == Mode.ReadMode) 
				throw new NotSupportedException("Read only stream");

			lock (parent_.BaseStream)
			{
				// This resizes the whole container file, so anything stored after this body is cut
				// off, or the file grows.
				parent_.BaseStream.SetLength(basePosition_ + value);
			}
		}

		/// <summary>
		/// Метод считывает из потока блок размером не более count байт в массив buffer, 
		/// начиная с позиции offset в массиве и с текущей позиции потока.
		/// </summary>
		/// <param name="buffer">Указатель на блок памяти.</param>
		/// <param name="offset">Смещение в массиве, с которого стоит начинать записывать считанные данные.</param>
		/// <param name="count">Количество считываемых байт.</param>
		/// <returns>Количество считанных байт.</returns>
		public override int Read(Byte[] buffer, int offset, int count)
		{
			if (mode_ == Mode.WriteMode) 
				throw new NotSupportedException("Write only stream");

			lock (parent_.BaseStream)
			{
				// Another sub-stream may have moved the shared stream, so this stream's own
				// position is restored first.
				if (thisPosition_ != parent_.BaseStream.Position) 
					parent_.BaseStream.Position = thisPosition_;

				// Reads are clamped to the body end: Length 100, Position 90 and count 32 read 10
				// bytes.
				int realCount = (Length - Position > count) ? count : (int)(Length - Position);
				int sizeReaded = parent_.BaseStream.Read(buffer, offset, realCount);
				thisPosition_ = parent_.BaseStream.Position;
				return sizeReaded;
			}
		}

		/// <summary>
		/// Метод записывает блок памяти размером в count байт из массива buffer в поток,
		/// начиная с позиции offset в массиве и с текущей позиции потока.
		/// </summary>
		/// <param name="buffer">Указатель на блок памяти.</param>
		/// <param name="offset">Смещение в массиве, с которого стоит начинать записывать данные.</param> 
		/// <param name="count">Количество записываемых байт.</param>
		public override void Write(Byte[] buffer, int offset, int count)
		{
			if (mode_ == Mode.ReadMode) 
				throw new NotSupportedException("Read only stream");
			lock (parent_.BaseStream)
			{

				if (thisPosition_ != parent_.BaseStream.Position) 
					parent_.BaseStream.Position = thisPosition_;

				parent_.BaseStream.Write(buffer, offset, count);
				thisPosition_ = parent_.BaseStream.Position;
				// Length follows the end of the last write; Seek is refused in write mode, so
				// writes are sequential and this is also the largest end.
				meta_.StreamLength = thisPosition_ - basePosition_;
			}
		}

		/// <summary>
		/// Метод устанавливает позицию в текущем потоке.
		/// </summary>
		/// <param name="offset">Смещение в байтах.</param>
		/// <param name="origin">Начальная точка смещения.</param>
		/// <returns>Новая позиция в потоке, после установки.</returns>
		public override long Seek(long offset, SeekOrigin origin)
		{
			// Seeking is only allowed while reading, which keeps the written length equal to the
			// write position.
			if (mode_ != Mode.ReadMode) 
				throw new NotSupportedException("Read only stream");
			
			switch (origin)
			{
				case SeekOrigin.Begin: thisPosition_ = basePosition_ + offset;break;
				case SeekOrigin.Current: thisPosition_ += offset;break;
				case SeekOrigin.End: thisPosition_ = basePosition_ + meta_.StreamLength + offset;break;
			}
			lock (parent_.BaseStream) 
				parent_.BaseStream.Seek(thisPosition_, SeekOrigin.Begin);
			
			return thisPosition_ - basePosition_;
		}

		/// <summary>
		/// Метод закрывает поток.
		/// </summary>
		public override void Close()
		{
			if (mode_ == Mode.WriteMode)
			{
				lock (parent_.BaseStream)
				{
					// The header is rewritten at the offset the constructor used, so its
					// FullLength must not change with StreamLength.
					parent_.BaseStream.Position = basePosition_ - meta_.FullLength;
					meta_.Save(parent_.BaseStream);
				}
				Flush();
			}

			// Closed is raised in both modes, after any header save and flush.
			OnClosed();
		}


		/// <summary>
		/// Метод, вызывающий событие "закрытие потока".
		/// </summary>
		private void OnClosed()
		{
			if ( Closed != null ) Closed(this);
		}
	}
}
