using Model.Data;
using Model.Services;

using GALRALIX.DatabaseModel.Database;
using GALRALIX.DatabaseModel.Disk;

namespace GALRALIX.DatabaseModel
{
	/// <summary>
	/// The live state of the open case, reached from everywhere: the model with its format, the
	/// view, the data tree, the sorter, the current service and the progress messages.
	/// </summary>
	public static class Common
	{
		private static Model model_;
		private static View view_;
		private static DataManager data_ = new DataManager();
		private static SortedData sortedData_;
		private static ServiceEnum service_;
		private static OperationsManager operationsManager_ = new OperationsManager();

		/// <summary>
		/// Made on first use with the format of this library, DeviceFormat_1.
		/// </summary>
		public static Model Model
		{
			get
			{
				if (model_ == null)
					model_ = new Model(new DeviceFormat_1());
				return model_;
			}
		}

		/// <summary>
		/// Made on first use; a new view hooks itself to Model, so the model comes first.
		/// </summary>
		public static View View
		{
			get
			{
				if (view_ == null)
					view_ = new View();
				return view_;
			}
			set { view_ = value; }
		}

		public static DataManager Data
		{
			get { return data_; }
		}

		public static SortedData SortedData
		{
			get { return sortedData_; }
			set { sortedData_ = value; }
		}

		public static ServiceEnum Service
		{
			get { return service_; }
			set { service_ = value; }
		}

		public static OperationsManager OperationsManager
		{
			get { return operationsManager_; }
		}
	}
}
