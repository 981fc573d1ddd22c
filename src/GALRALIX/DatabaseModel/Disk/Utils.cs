using System.IO;

namespace GALRALIX.DatabaseModel.Disk
{
	public class Utils
	{
		/// <summary>
		/// Copies data from one stream into another.
		/// </summary>
		/// <param name="src">Source stream. Copying starts from its beginning.</param>
		/// <param name="dest">Destination stream. Data will be writen to current position.</param>
		static public void Copy( Stream src, Stream dest )
		{
			// Copying always starts at the beginning, whatever position src is at.
			src.Seek( 0, SeekOrigin.Begin );

			byte[] buffer = new byte[65536];
			// The loop ends when Position reaches Length, so src must support both.
			while( src.Length > src.Position )
			{
				int readed = src.Read( buffer, 0, buffer.Length );
				dest.Write( buffer, 0, readed );
			}
		}


		/// <summary>
		/// Copies data from one stream into another.
		/// </summary>
		/// <param name="src">Source stream.</param>
		/// <param name="sourseOffset">Position in source stream to start from.</param>
		/// <param name="dest">Destination stream. Data will be writen to its current position.</param>
		/// <param name="bytesToCopy">Data length to copy.</param>
		static public void Copy( Stream src, long sourseOffset, Stream dest, long bytesToCopy )
		{
			src.Seek( sourseOffset, SeekOrigin.Begin );

			byte[] buffer = new byte[65536];
			while( bytesToCopy > 0 )
			{
				// Chunks are at most 64 KiB. For example, 150000 bytes go as 65536, 65536, then
				// 18928.
				long count = bytesToCopy;
				if( count > buffer.Length )
					count = buffer.Length;

				int readed = src.Read( buffer, 0, (int)count );
				if( readed == 0 )
					throw new EndOfStreamException();
				dest.Write( buffer, 0, readed );
				bytesToCopy -= readed;
			}
		}
	}// end of class

}// end of namespace
