using System.Text;

namespace GALRALIX.Utils
{
	/// <summary>
	/// Conversions of text that may come as ANSI bytes held in a string.
	/// </summary>
	public class StringConvertor
	{
		/// <summary>
		/// When ansi is true, each character of text is taken as one byte of the ANSI code page and
		/// the bytes are decoded; otherwise text is already Unicode and is returned as it is.
		/// </summary>
		public static string ConvertANSIString(string text, bool ansi)
		{
			if (!ansi)
				return text;

			byte[] bytes = new byte[text.Length];
			for (int i = 0; i < text.Length; i++)
				bytes[i] = (byte)text[i];
			return Encoding.Default.GetString(bytes);
		}
	}
}
