using System;
using System.Security.Cryptography;

using Model.Data;
using Model.Data.Storage;
using Model.Data.Storage.Factory;

namespace Model.Services
{
	#region HASHES_IN_DATABASE

	// A reason for hashes:
	//  We can not store meta data and binary data inside the same
	//  SqlDocc and measures removing bin data (via reference for example)
	//  will affect meta data
	//  so for this reason we need the hash
	//  because hash allow us verify the integrity of bin data
	//
	//  We may use reporting service for storing binary data but this
	// is not universal


	//Every row has following fields in database 
	//(e. g. Columns at ColuimnsTable, Bins at BinariesTable, Rows at RowsTable)
	//@md5sign, @md5verificator, @sha1sign, @sha1verificator.

	//@md5verificator, @sha1verificator are equal to MD5 and SHA1 of the concatenation of all 
	//other fields in the row (i. e. @md5sign, @md5verificator, @sha1sign, @sha1verificator are excluded).

	//@md5sign, @sha1sign are caculated as follows:

	//if size of row content is less than SignSize =>
	//then @md5sign and @sha1sign are equal to MD5 and SHA1 from this contont.

	//if size of row content is greater than SignSize =>
	//then consider the blocks with 1024 bytes : b1, b2, b3, …, bn.
	//@md5sign = MD5(MD5(MD5(…MD5(MD5(MDC4(MDC4(b1),(b2)), b3), …),bn-1), bn). 
	//@sha1sign = SHA1(SHA1(SHA(…SHA(SHA(SHA(SHA(SHA(SHA1(b1),(b2)), b3), …),bn-1), bn)

	//@md5verificator, @sha1verificator are calcutaled per row as follows:
	//@md5verificator = MD5(concatenation of all other fields in this row)
	//@sha1verificator = SHA1(concatenation of all other fields in this row)

	#endregion HASHES_IN_DATABASE

	/// <summary>
	///  About validation:
	///  We can use this function because invalidation
	///  occur only as a result of binary data removal
	///  and this will lead to meta data removal
	///  but also binary data validation is required in case of data recovery when
	///  we do not know if row was deleted
	/// 
	///  The thing we wnat to achieve here is system health after crash 
	/// </summary>
	public abstract class HashManager
	{
		// Collect block for hashing is calculated as following
		// 1024 is what is defined in the documentation:
		// HASHES_IN_DATABASE

		// performance Tests:
		// satistics 1024 ->327MB/S
		//           65000 ->339MB/S
		//  I think in case of searching we have to take 1024 to not confuse MD5 usage
		//  on 1024 block and MD5 on block of 65,000

		public static int SignSize = 1024;

		/// <summary>
		/// Stores a computed sign against a grid row.
		/// </summary>
		public abstract void SetDigitalSignGrid(int gridID, string sign);
		
		/// <summary>
		/// Stores a computed sign against a binary row.
		/// </summary>
		public abstract void SetDigitalSignBinary(int binaryID, string sign);

		/// <summary>
		/// function revision
		///  We get more robust and more performing behavior if we always append
		/// </summary>
		public abstract void Update(IntPtr data, int size);

		/// <summary>
		/// function revision
		///  no state should be changed after calling this funcion
		/// </summary>
		public abstract void Finalize(IntPtr data, int size, out string result);

		/// <summary>
		/// function revision 
		/// </summary>
		public abstract void UpdateVerify(IntPtr pData, int size, string sign);

		/// <summary>
		/// function revision 
		///  
		///  no state should be changed after calling this function
		/// </summary>
		public abstract bool VerifyData(IntPtr data, int size, string sign);

		/// <summary>
		/// function revision
		///  should be done at start not at constructor because factory AKA Services 
		///  does not set database !!! which is needed to compute digital sign
		/// </summary>
		public abstract void UpdateDatabaseHash();

		public abstract bool ValidateDatabase();

		protected HashManager()
		{
		}
	}
}
