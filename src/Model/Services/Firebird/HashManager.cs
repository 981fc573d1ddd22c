/*
 * Signs and checks data through a native library, and stores signatures and hashes through the
 * Firebird storage model. Update and Finalize pass data to the library, with Finalize returning a
 * signature string; UpdateVerify and VerifyData pass data together with a signature, and
 * VerifyData returns the result. ValidateDatabase checks the global hash, then the tables, then
 * the binaries, reporting progress between the steps.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using Model.Algorithms;
using Model.Data;
using Model.Data.Storage.Firebird;
using Model.Utils;

#pragma warning disable 1591

namespace Model.Services.Firebird
{
	public class HashManager : Model.Services.HashManager
	{
		/// <summary>
		/// Storage model used for every storage call; SetModel can replace it after construction.
		/// </summary>
		private StorageModel model_;
		/// <summary>
		/// Entry points of the native library, called with the C calling convention; signature
		/// strings cross as ANSI text.
		/// </summary>
		[DllImport("ldr.dll", EntryPoint = "Update", CallingConvention = CallingConvention.Cdecl)]
		public static extern void UpdateFunc(IntPtr data, int size);
		[DllImport("ldr.dll", EntryPoint = "Finalize", CallingConvention = CallingConvention.Cdecl)]
		public static extern bool FinalizeFunc(IntPtr data, int size, [MarshalAs(UnmanagedType.LPStr)] StringBuilder result, int resultSize);
		[DllImport("ldr.dll", EntryPoint = "UpdateVerify", CallingConvention = CallingConvention.Cdecl)]
		public static extern void UpdateVerifyFunc(IntPtr pData, int size, IntPtr sign, int signSize);
		[DllImport("ldr.dll", EntryPoint = "VerifyData", CallingConvention = CallingConvention.Cdecl)]
		public static extern bool VerifyDataFunc(IntPtr pData, int size, IntPtr sign, int signSize);

		public HashManager(StorageModel model)
		{
			model_ = model;
		}

		#region HashManager Members

		public void SetModel(StorageModel model)
        {
			model_ = model;
        }

		public override void SetDigitalSignGrid(int gridID, string sign)
		{
			FirebirdCaseWrapper.SetGridHash(model_, gridID, sign);
		}

		public override void SetDigitalSignBinary(int binaryID, string sign)
		{
			FirebirdCaseWrapper.SetBinaryHash(model_, binaryID, sign);
		}

		public override void Update(IntPtr data, int size)
		{
			UpdateFunc(data, size);
		}

		/// <summary>
		/// The result buffer has room for SignSize characters; a false return from the native call
		/// becomes an exception, and result is then never assigned.
		/// </summary>
		public override void Finalize(IntPtr data, int size, out string result)
		{
			StringBuilder resultBuilder = new StringBuilder(SignSize);
			if (!FinalizeFunc(data, size, resultBuilder, SignSize))
			{
				throw new Exception("DatabaseModel.Storage.ErrorGeneratingHashes");
			}
			result = resultBuilder.ToString();
		}

		/// <summary>
		/// The signature is copied into unmanaged ANSI memory, passed with its character count and
		/// freed in finally, even if the native call throws. A null sign gives a zero pointer, then
		/// sign.Length throws NullReferenceException and nothing is freed.
		/// </summary>
		public override void UpdateVerify(IntPtr pData, int size, string sign)
		{
			IntPtr signPointer = IntPtr.Zero;
			try
			{
				signPointer = Marshal.StringToHGlobalAnsi(sign);
				UpdateVerifyFunc(pData, size, signPointer, sign.Length);
			}
			finally
			{
				if (signPointer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(signPointer);
				}
			}
		}

		/// <summary>
		/// Uses the same marshalling as UpdateVerify and returns false unless the native check
		/// succeeds.
		/// </summary>
		public override bool VerifyData(IntPtr data, int size, string sign)
		{
			bool isverified = false;
			IntPtr signPointer = IntPtr.Zero;
			try
			{
				signPointer = Marshal.StringToHGlobalAnsi(sign);
				isverified = VerifyDataFunc(data, size, signPointer, sign.Length);
			}
			finally
			{
				if (signPointer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(signPointer);
				}
			}

			return isverified;
		}

        /// <summary>
        /// Computes the global hash over the whole database and stores it.
        /// </summary>
        public override void UpdateDatabaseHash()
        {
            FirebirdCaseWrapper.UpdateTableHash(model_, FirebirdCaseWrapper.CalculateGlobalDatabaseHash(model_));
        }

        /// <summary>
        /// Progress runs on a 100 scale: 5 before the global hash, 30 before the tables, 70 before
        /// the binaries and 100 at the end. The first failing check returns false at once, leaving
        /// progress at its last value.
        /// </summary>
        public override bool ValidateDatabase()
        {
            model_.Services.OperationsManager.OnInitProgress(100);
            model_.Services.OperationsManager.OnSetProgress(5);
            model_.Services.OperationsManager.OnSetMessage("Application.Database.Opening.Validate", ProgressMessageLevel.ShowAtDebugLevel);

            if (!FirebirdCaseWrapper.ValidateGlobalHash(model_))
            {
                return false;
            }
            model_.Services.OperationsManager.OnSetProgress(30);
            if (!FirebirdCaseWrapper.ValidateTables(model_))
            {
                return false;
            }
            model_.Services.OperationsManager.OnSetProgress(70);
            if (!FirebirdCaseWrapper.ValidateBinaries(model_))
            {
                return false;
            }
            model_.Services.OperationsManager.OnSetProgress(100);
            return true;
        }
        #endregion // HashManager Members
    }
}
