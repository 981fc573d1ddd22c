/*
 * Implements the abstract HashManager contract for the old storage format without computing or
 * storing any hash, so callers that go through the base type get harmless results from signing and
 * database checks, while the two verification calls raise NotSupportedException.
 */
using System;

using Model.Data.Storage.Old;
using Model.Data.Old;
using Model.Data;

using GALRALIX.DatabaseModel.Database;
using GALRALIX.DatabaseModel.Storage;

using Model.Utils;
using Model.Algorithms;
using Model.Algorithms.Old;

namespace Model.Services.Old
{
	/// <summary>
	/// For this format, SetDigitalSignGrid, SetDigitalSignBinary, Update and UpdateDatabaseHash do
	/// nothing. Finalize yields an empty string and ValidateDatabase always accepts. Only
	/// UpdateVerify and VerifyData throw NotSupportedException.
	/// </summary>
	public class HashManager : Model.Services.HashManager
	{
		private StorageModel model_;
		
		public HashManager() {}

		public override void SetDigitalSignGrid(int gridID,
												string sign)
		{
		}

		public override void SetDigitalSignBinary(int binaryID,
												  string sign)
		{
		}

		public override void Update(IntPtr data,int size)
		{
		}

		public override void UpdateVerify(IntPtr pData,
										  int size,
										  string sign)
		{
			// Throws instead of returning, so code calling UpdateVerify through the base type must
			// handle NotSupportedException for this format.
			throw new NotSupportedException();
		}

		public override bool VerifyData(IntPtr data,
										int size,
										string sign)
		{
			throw new NotSupportedException();
		}

		public override void Finalize(IntPtr data,
									  int size,
									  out string result)
		{
			// The out parameter must be assigned; every input, including zero size, yields the
			// same empty sign.
			result = "";
		}

		public override void UpdateDatabaseHash()
		{

		}

		public override bool ValidateDatabase()
		{
			// Nothing is compared: the sign setters above keep nothing, so every database passes.
			return true;
		}

		public void SetModel(StorageModel model)
		{
			model_ = model;
		}
	}
}
