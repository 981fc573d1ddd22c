using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GALRALIX.DatabaseModel.Storage.Ole2.Linux
{
	/// <summary>
	/// Структура для внутреннего использования
	/// </summary>
	public class Storage : IStorage
	{
		/// <summary>
		/// Native storage handle, used as given. Close releases it.
		/// </summary>
		private IntPtr storage = IntPtr.Zero;

		public Storage( IntPtr storage )
		{
			this.storage = storage;
		}

		// создание потока
		public System.IO.Stream CreateStream( string name, uint grfMode )
		{
			return null;
		}

		// открытие потока
		public System.IO.Stream OpenStream( string name, uint grfMode )
		{
			// The native stream handle is wrapped in this namespace's Stream type.
			return new Stream( Import.Storage.OpenStream( storage, name, grfMode ) );
		}

		// создание подконтейнера
		public IStorage CreateStorage( string name, uint grfMode )
		{
			return null;
		}

		// открытие подконтейнера
		public IStorage OpenStorage( string name, uint grfMode )
		{
			// The child storage gets a wrapper of its own and needs its own Close.
			IntPtr newStorage = Import.Storage.OpenStorage( this.storage, name, grfMode );
			return new Storage( newStorage );
		}

		// удаляет запись в контейнере с именем name
		public void DestroyElement( string name )
		{
		}

		// создает перечислитель содержимого объекта
		public IEnumSTATSTG EnumElements()
		{
			Import.Storage.EnumElements( storage );

			return new EnumSTATSTG();
		}

		// вспомогательная информация об объекте
		public STATSTG Stat( uint grfStatFlag )
		{
			STATSTG statstg = new STATSTG();
			return statstg;
		}

		// освобождение ресурсов объекта
		public void Close()
		{
			Import.Storage.Close( storage );
		}
	} // class
} // namespace
