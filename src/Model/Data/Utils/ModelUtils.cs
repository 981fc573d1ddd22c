using System.Text;

namespace Model.Data.Utils
{
	public abstract class ModelUtils
	{
		#region Static
		//Returns true if given type is binary.
		public static bool IsBinaryType(DataType type)
		{
			bool ret = false;
			switch (type)
			{
				case DataType.Binary:
				case DataType.Image:
				case DataType.Sound:
					ret = true;
					break;
				default:
					ret = false;
					break;
			}
			return (ret);
		}

		//Returns true, if node contains binary data.
		public static bool CanExportData(TreeItem node)
		{
			if (node == null)
				return (false);

			if (node is Binary)
				return (IsBinaryType((node as Binary).DataType));

			if (node is Table)
				return (true);

			return (false);
		}

		//Returns true, if node contains binary data, and is supported by internal viewers.
		public static bool CanOpenData(TreeItem node)
		{
			if (node == null)
				return (false);

			if (node is Binary)
				return (IsBinaryType((node as Binary).DataType));

			Table table;

			// A one-column, one-row table is openable only if its first cell is binary. If that
			// row has no cells, the method returns true.
			if ((table = (node as Table)) != null)
				if (table.Header.SubItemsCount == 1 && table.SubItemsCount == 1)
				{
					foreach (Row row in table)
						foreach (Cell cell in row)
							return (IsBinaryType(cell.DataType));

					return (true);
				}

			return (false);
		}
		
		//Most text data is stored as unicode strings.
		public static string ConvertToUnicode(byte[] data)
		{
			// data must not be null.
			int size = data.GetLength(0);

			//Remove unicode null at end if present..
			if (size >= 2)
				if (data[size - 1] == 0 && data[size - 2] == 0)
					size -= 2;

			return (UnicodeEncoding.Unicode.GetString(data, 0, size));
		}
		#endregion
		#region Abstract methods
		/// <summary>
		/// Counts available items without an extra fetch
		/// </summary>
		public abstract int GetSignificantSubItems(TreeItem item);

		/// <summary>
		/// Counts available items with fetches on all levels.
		/// </summary>
		public abstract int GetAllSignificantSubItems(TreeItem item);
		#endregion
	}
}
