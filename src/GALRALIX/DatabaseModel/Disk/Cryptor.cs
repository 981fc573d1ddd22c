namespace GALRALIX.DatabaseModel.Disk
{
	using System;
	using System.Runtime.InteropServices;

	using global::Model.Data;

	/// <summary>
	/// Класс реализует шифрование.
	/// </summary>
	public class Cryptor
	{
		/// <summary>
		/// Размер блока зашифрованных данных.
		/// </summary>
		public const int BlockSize = 16;

		/// <summary>
		/// When this flag is false, DecryptData and EncryptData skip the native call and return
		/// zero, leaving the output buffer untouched.
		/// </summary>
		private static bool doCrypting = true;


		/// <summary>
		/// Метод шифрования и расшифрования данных.
		/// </summary>
		/// <param name="data">Массив обрабатываемых данных.</param>
		/// <param name="size">Размер блока обрабатываемых данных.</param>
		/// <param name="buffer">Указатель на выделенный блок памяти под результат.</param>
		/// <param name="count">Размер полученного блока.</param> 
		/// <param name="direction">Направление работы акселератора.</param> 
		/// <returns>Код результата акселератора.</returns>
		[DllImport("ldr.dll", EntryPoint = "Crypt", CallingConvention = CallingConvention.Cdecl)]
		private static extern int Crypt(
			[In, Out] byte[] data,
			int size,
			IntPtr buffer,
			ref int count,
			Direction direction
		);

		
		/// <summary>
		/// Экспортированный метод копирования сервиса
		/// </summary>
		/// <returns>Код ошибки</returns>
		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int BackUpService();


		/// <summary>
		/// Экспортированный метод восстановления сервиса.
		/// </summary>
		/// <returns>Код ошибки</returns>
		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int RestoreService();


		/// <summary>
		/// Экспортированный метод установки сервиса.
		/// </summary>
		/// <param name="service">Идентификатор сервиса.</param>
		/// <param name="version">Версия сервиса.</param>
		/// <returns>Код ошибки</returns>
		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int SetService(ServiceEnum service, [MarshalAs(UnmanagedType.LPWStr)] string version);




		/// <summary>
		/// The native side indexes into src and dest by the given offsets itself, so both memory
		/// regions must stay valid and large enough for the whole call.
		/// </summary>
		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int EncryptBlock(IntPtr src, int srcOffset, int srcSize, IntPtr dest, int destOffset, [In] Byte[]initVector);

		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int DecryptBlock(IntPtr src, int srcOffset, int srcSize, IntPtr dest, int destOffset, [In] Byte[]initVector);

		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int EncryptFinalBlock(IntPtr src, int srcOffset, int srcSize, IntPtr dest, int destOffset, [In] Byte[]initVector);

		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int DecryptFinalBlock(IntPtr src, int srcOffset, int srcSize, IntPtr dest, int destOffset, [In] Byte[]initVector);



		/// <summary>
		/// Метод расшифровывания данных.
		/// </summary>
		/// <param name="data">Данные для расшифрования.</param>
		/// <param name="dec_data">Указатель на выделенную область памяти под расшифрованные данные.</param>
		/// <returns>Размер расшифрованного блока данных.</returns>
		public static int DecryptData(byte[] data, IntPtr dec_data)
		{
			// The native Crypt reports the produced byte count through this reference; it stays
			// zero when crypting is off.
			int dec_count = 0;

			try
			{
				// data.Length is passed as size, so the whole array is processed; a null array
				// throws before the native call.
				if(doCrypting)
					Crypt(data, data.Length, dec_data, ref dec_count, Direction.Decrypt);
			}
			catch(Exception ex)
			{
				// Any exception from the call, such as a missing native library, reaches the
				// caller.
				throw ex;
			}
			return dec_count;
		}

		/// <summary>
		/// Метод шифрования данных.
		/// </summary>
		/// <param name="data">Данные для шифрования.</param>
		/// <param name="enc_buf">Указатель на выделенную область памяти под зашифрованные данные.</param>
		/// <returns>Размер зашифрованного блока данных.</returns>
		public static int EncryptData(byte[] data, IntPtr enc_buf)
		{
			int enc_count = 0;

			try
			{
				// dest must already be allocated by the caller with room for the result; the
				// written byte count comes back through enc_count.
				if(doCrypting)
					Crypt(data, data.Length, enc_buf, ref enc_count, Direction.Encrypt);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return enc_count;
		}


		/// <summary>
		/// Направление работы акселератора.
		/// </summary>
		private enum Direction
		{
			/// <summary>
			/// These values cross into the native library as 0 and 1, so their order must not
			/// change.
			/// </summary>
			Encrypt,
			Decrypt
		}
	}


}
