using System.IO;

namespace Foundation
{
	public static class Drawing
	{
		/// <summary>
		/// Reads an image from the stream into a bitmap of its own, so the stream may be closed
		/// afterwards. A null stream (a missing resource) gives null.
		/// </summary>
		public static System.Drawing.Image ImageFromStream(Stream stream)
		{
			if (stream == null)
				return null;

			using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream))
			{
				return new System.Drawing.Bitmap(image);
			}
		}
	}
}
