/*
 * Link2 model utilities. Both significant-sub-item counts throw NotSupportedException.
 * SetAccessMode switches a Firebird database between read-only and read-write through
 * FbConfiguration, and SetModel keeps the storage model.
 */
using System;
using FirebirdSql.Data.Services;

namespace Model.Data.Link2.Utils
{
	public class ModelUtils : Data.Utils.ModelUtils
	{
		private Data.Storage.Link2.StorageModel model_;

		// Methods
		public override int GetSignificantSubItems(TreeItem item)
		{
			throw new NotSupportedException();
		}

		public override int GetAllSignificantSubItems(TreeItem item)
		{
			throw new NotSupportedException();
		}

		public static void SetAccessMode(string connectionString, bool readOnly)
		{
			try
			{
				// The connection string must be assigned before SetAccessMode is called, since the
				// helper uses it to reach the server.
				FbConfiguration configHelper = new FbConfiguration();
				configHelper.ConnectionString = connectionString;
				configHelper.SetAccessMode(readOnly);
				configHelper = null;
			}
			catch (Exception ex)
			{
				// Failures are only traced and not rethrown, so the caller gets no signal that the
				// access mode stayed unchanged.
				System.Diagnostics.Trace.WriteLine(ex.Message);
			}
		}

		public void SetModel(Data.Storage.Link2.StorageModel model)
		{
			this.model_ = model;
		}
	}
}
