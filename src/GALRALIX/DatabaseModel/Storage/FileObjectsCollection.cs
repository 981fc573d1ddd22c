using System.Collections.Generic;

namespace GALRALIX.DatabaseModel.Storage
{
	/// <summary>
	/// The elements of a storage, as found by IWrapper.EnumIStorageObject.
	/// </summary>
	public class FileObjectsCollection : List<FileObject>
	{
		public bool Find(string name)
		{
			foreach (FileObject fileObject in this)
			{
				if (fileObject.FileName == name)
					return true;
			}
			return false;
		}

		public FileObject Item(int index)
		{
			return this[index];
		}
	}
}
