/*
 * Sets up the base signature scanner to find PCX data by a fixed four-byte header, with no end
 * marker.
 */
namespace Utils.Sorter
{
	public class PCXLoader : SimpleSignatureLoader
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public PCXLoader(ISorterTaskManager taskManager) :
			base(taskManager)
		{
			startSignature = new Signature( new byte[] { 0x0A, 0x05, 0x01, 0x08});
			endSignature = new Signature( new byte[] { } );
		}
	}
}
