/*
 * A single shared Factory builds IWrapper objects backed by the Windows IStorage wrapper, either
 * empty or around an existing IStorage.
 */
using Model.Data.Storage.Factory;
using GALRALIX.DatabaseModel.Database;

namespace GALRALIX.DatabaseModel.Storage
{
	public class Factory
	{
		/// <summary>
		/// Created the first time Instance is read and reused after that.
		/// </summary>
		private static Factory instance;
		public static Factory Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Factory();
				}

				return instance;
			}
		}

		public IWrapper CreateWrapper()
		{
			return new GALRALIX.DatabaseModel.Storage.Ole2.Windows.IStorageWrapper();
		}

		public IWrapper CreateWrapper(IStorage storage)
		{
			IWrapper wrapper = new GALRALIX.DatabaseModel.Storage.Ole2.Windows.IStorageWrapper(storage);
			// The wrapper's contents are enumerated before it is returned, so callers get a
			// wrapper that is already filled.
			wrapper.EnumIStorageObject();
			return wrapper;
		}


	}
}
