using System.IO;
using System.Runtime.InteropServices;

namespace GALRALIX.DatabaseModel.Storage
{
	/// <summary>
	/// Everything of IWrapper that works on an open IStorage; the platform wrappers add the opening
	/// and creating of the file.
	/// </summary>
	public abstract class IBaseStorageWrapper
	{
		protected IStorage storage;

		private FileObjectsCollection fileObjects = new FileObjectsCollection();

		public IStorage Storage
		{
			get { return storage; }
		}

		public FileObjectsCollection FileObjectsCollection
		{
			get { return fileObjects; }
		}

		/// <summary>
		/// Refills FileObjectsCollection with the elements of the storage.
		/// </summary>
		public void EnumIStorageObject()
		{
			fileObjects.Clear();

			IEnumSTATSTG statEnum = storage.EnumElements();
			STATSTG stat;
			int fetched;
			statEnum.Next(1, out stat, out fetched);
			while (fetched == 1)
			{
				FileObject fileObject = new FileObject();
				fileObject.FileName = stat.pwcsName;
				if (stat.type == 1/*STGTY_STORAGE*/)
					fileObject.FileType = FileType.Storage;
				fileObjects.Add(fileObject);

				statEnum.Next(1, out stat, out fetched);
			}
			statEnum.Close();
		}

		public Stream GetReadStream(string name)
		{
			// STGM_READ | STGM_SHARE_EXCLUSIVE
			return storage.OpenStream(name, (uint)Win32.STGM.STGM_SHARE_EXCLUSIVE);
		}

		/// <summary>
		/// Creates the stream, or empties it when it exists.
		/// </summary>
		public Stream GetWriteStream(string name)
		{
			// STGM_CREATE | STGM_READWRITE | STGM_SHARE_EXCLUSIVE
			Stream stream = storage.CreateStream(name, 0x00001012);

			if (!fileObjects.Find(name))
			{
				FileObject fileObject = new FileObject();
				fileObject.FileName = name;
				fileObjects.Add(fileObject);
			}
			return stream;
		}

		public void SaveToStream(string name, byte[] data)
		{
			Stream stream = GetWriteStream(name);
			try
			{
				stream.Write(data, 0, data.Length);
			}
			finally
			{
				stream.Close();
			}
		}

		public void Delete(string name)
		{
			storage.DestroyElement(name);
			fileObjects.RemoveAll(fileObject => fileObject.FileName == name);
		}

		/// <summary>
		/// Storage is null afterwards, so a second call does nothing.
		/// </summary>
		public void CloseStorage()
		{
			if (storage != null)
			{
				storage.Close();
				storage = null;
			}
		}
	}
}
