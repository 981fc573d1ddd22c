using System.IO;

namespace GALRALIX.DatabaseModel.Disk.LDOStorage
{
	/// <summary>
	/// Контейнер потоков (.ldo): заголовок StorageMD в начале файла, затем потоки, каждый со своим
	/// заголовком StreamMD. Поток находится по смещению своего заголовка.
	/// </summary>
	public class Storage
	{
		private System.IO.Stream baseStream_;
		private StorageMD meta_ = new StorageMD();

		/// <summary>
		/// Файл контейнера; служит и объектом блокировки для всех его потоков.
		/// </summary>
		public System.IO.Stream BaseStream
		{
			get { return baseStream_; }
		}

		/// <summary>
		/// Создаёт пустой контейнер, заменяя существующий файл.
		/// </summary>
		public void Create(string fileName)
		{
			Close();
			baseStream_ = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
			meta_ = new StorageMD();
			meta_.Save(baseStream_);
			baseStream_.Flush();
		}

		public void Open(string fileName)
		{
			Close();
			baseStream_ = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
			meta_.Load(baseStream_);
		}

		/// <summary>
		/// Повторный вызов и вызов до открытия ничего не делают.
		/// </summary>
		public void Close()
		{
			if (baseStream_ != null)
			{
				baseStream_.Close();
				baseStream_ = null;
			}
		}

		/// <summary>
		/// Новый поток для записи в конце файла.
		/// </summary>
		public Stream CreateStream()
		{
			lock (baseStream_)
				return new Stream(this, Stream.Mode.WriteMode, baseStream_.Length);
		}

		/// <summary>
		/// Поток для чтения, заголовок которого лежит по смещению offset.
		/// </summary>
		public Stream OpenStream(long offset)
		{
			return new Stream(this, Stream.Mode.ReadMode, offset);
		}
	}
}
