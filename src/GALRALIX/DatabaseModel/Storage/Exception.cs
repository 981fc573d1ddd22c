/*
 * Two exception types for the storage layer, both built on ModelException; when no parameter is
 * given, they pass null.
 */
using Model.Utils;

namespace GALRALIX.DatabaseModel.Storage
{
	public class Exception : ModelException
	{
		public Exception(string message, object parameter) : base(message, parameter)
		{
			
		}

		public Exception(string message) : base(message, null)
		{

		}
	}

	public class BadStorage : ModelException
	{
		public BadStorage(string message) : base(message, null)
		{

		}

		public BadStorage(string message, object parameter) : base(message, parameter)
		{

		}
	}
}
