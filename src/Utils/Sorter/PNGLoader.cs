/*
 * Sets up the base signature scanner for PNG data.
 */
namespace Utils.Sorter
{
	/// <summary>
	/// Загрузчик файлов PNG
	/// </summary>
	public class PNGLoader : SimpleSignatureLoader
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		public PNGLoader(ISorterTaskManager taskManager) :
			base(taskManager)
		{
			// A match begins at the standard eight-byte PNG header.
			startSignature = new Signature( new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
			// A match ends at the IEND chunk type followed by that chunk's fixed CRC bytes.
			endSignature = new Signature( new byte[] { (byte)'I', (byte)'E', (byte)'N', (byte)'D', 0xAE, 0x42, 0x60, 0x82 } );
			imageFormat = System.Drawing.Imaging.ImageFormat.Png;
		}
	}
}
