using System.IO;

namespace Utils.Sorter
{
	public class TIFLoader : SimpleSignatureLoader
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="taskManager">Менеджер задач, выполняющий запрос на работу с потоком</param>
		public TIFLoader(ISorterTaskManager taskManager) :
			base(taskManager)
		{
			startSignature = new Signature(new byte[] { (byte)'I', (byte)'I', 0x2A, 0x00 } );
            endSignature = new Signature(new byte[] { 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
			imageFormat = System.Drawing.Imaging.ImageFormat.Tiff;
		}
		
		/// <summary>
		/// Заменяем метод поиска начала файла
		/// </summary>
		protected override long FindBegin(Stream stream)
		{
			long retVal = base.FindBegin(stream);
			// проверяем, что найденная находится в файле
			if (retVal != -1)
			{
				// Skip the four-byte header to read the first IFD offset that follows it.
				stream.Position = retVal + startSignature.Length;
				// смещение до IFD
                byte[] bytes = new byte[4];
                int offs = 0;
                if (stream.Read(bytes, 0, 4) == 4)
                {
                    // Assembled little-endian to match the "II" byte order, e.g. 08 00 00 00 gives
                    // 8.
                    offs = bytes[0];
                    offs |= bytes[1] << 8;
                    offs |= bytes[2] << 16;
                    offs |= bytes[3] << 24;
                }
                
                // A zero or negative offset, or a short read leaving offs at 0, rejects the match
                // as not a real TIFF.
                if (offs <= 0)
               {
            	    // ошибка, такого быть не должно
            	    retVal = -1;
                }
			}
			return retVal;
		}
	}
}
