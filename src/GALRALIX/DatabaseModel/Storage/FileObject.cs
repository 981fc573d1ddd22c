/*
 * Holds a file name, a stream and a file type, which defaults to FileType.Stream; it does not open
 * or close the stream itself.
 */
using System.IO;

namespace GALRALIX.DatabaseModel.Storage
{
	public class FileObject
	{
		private FileType fileType = FileType.Stream;
		private string fileName;
		private Stream fileStream;

		public FileObject()
		{
		}

		public string FileName
		{
			get {return fileName;}
			set {fileName = value;}
		}

		public FileType FileType
		{
			get {return fileType;}
			set {fileType = value;}
		}

		public System.IO.Stream FileStream
		{
			get {return fileStream;}
			set {fileStream = value;}
		}
	}
}
