using System.Text;

namespace Model.Data
{
	/// <summary>
	/// MD5 and SHA1 of a node's data, as hex strings.
	/// </summary>
	public class Hashes
	{
		/// <summary>
		/// Name of the MD5 property.
		/// </summary>
		public const string nameMD5 = "MD5";

		private string md5_ = string.Empty;
		private string sha1_ = string.Empty;

		/// <summary>
		/// A new empty instance on every read, so a node can fill in its own.
		/// </summary>
		public static Hashes Empty
		{
			get { return new Hashes(); }
		}

		public string MD5
		{
			get { return md5_; }
			set { md5_ = value; }
		}

		public string SHA1
		{
			get { return sha1_; }
			set { sha1_ = value; }
		}

		/// <summary>
		/// Lowercase hex, two digits per byte.
		/// </summary>
		public static string BytesToString(byte[] bytes)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in bytes)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}
}
