/*
 * Keeps a database as a set of files that share one base name and differ by extension: a document
 * storage, an external storage, a view storage, a version file and a hash file. New creates the
 * set. Open loads the view, the data tree and the sorter in that order. Save writes the view and
 * sorter back, and CloseView records hashes and the version before closing the storages. The
 * loaded objects live in the shared Common state, so the view storage must be open in
 * Common.Model.ViewStorage before a view or sorter is read or written. Copy, Rename, DeleteFiles
 * and SaveAsObsolete move or back up the whole set by name.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Xml.Serialization;


using GALRALIX.DatabaseModel.Database;
using GALRALIX.DatabaseModel.Disk;
using GALRALIX.DatabaseModel.Xml;
using GALRALIX.DatabaseModel.Storage;

using Model.Data;
using Model.Utils;

using Exception = System.Exception;

using Foundation.Diagnostics;
using Foundation;

namespace GALRALIX.DatabaseModel.Disk
{
	public class DeviceFormat_1 : FastFormat1_2_1
	{
		#region Constructor

		public DeviceFormat_1()
		{ }
		
		/// <summary>
		/// Stores the observer in the inherited field; the parameterless constructor leaves it
		/// unset.
		/// </summary>
		public DeviceFormat_1(AAbortObserver abortObserver)
		{
			abortObserver_ = abortObserver;
		}

		#endregion
		#region Override functions

		/// <summary>
		/// Copies the buffer into a memory stream and rewinds it before deserializing, because
		/// reading starts at the current position; the serializer field is reused for every call.
		/// </summary>
		protected override Node.Memento GetTypes(byte[] dataBuffer)
		{
			MemoryStream ms = new MemoryStream();

			ms.Write(dataBuffer, 0, dataBuffer.Length);
			ms.Seek(0, SeekOrigin.Begin);

			Node.Memento types = (Node.Memento)serializer.Deserialize(ms);
			ms.Close();

			return types;
		}
		
		/// <summary>
		/// Deletes each file of the set that exists and skips the rest, so it can run on a partial
		/// or absent set; the .pds.hash name matches the file CloseView writes.
		/// </summary>
		public void DeleteFiles(string name)
		{
			string fileName = Path.GetFileNameWithoutExtension(name);
			string filePath = Path.GetDirectoryName(name);
			// A bare file name or a root path yields no directory, so the prefix stays empty. For
			// example, C:\db\case.pds gives the prefix C:\db\ and the base case, so the set is
			// C:\db\case.pds, C:\db\case.ldo, C:\db\case.viw and so on.
			filePath = filePath == null || filePath == string.Empty ? "" : filePath + Path.DirectorySeparatorChar;

			if (File.Exists(filePath + fileName + DOCUMENT))
				File.Delete(filePath + fileName + DOCUMENT);

			if (File.Exists(filePath + fileName + EXTSTORAGE))
				File.Delete(filePath + fileName + EXTSTORAGE);

			if (File.Exists(filePath + fileName + VIEW))
				File.Delete(filePath + fileName + VIEW);

			if (File.Exists(filePath + fileName + ".pds.hash"))
				File.Delete(filePath + fileName + ".pds.hash");

			if (File.Exists(filePath + fileName + VERSION))
				File.Delete(filePath + fileName + VERSION);
		}

		/// <summary>
		/// Hashes the whole stream from its start, then puts the position back where the caller
		/// left it. SHA1 is computed only when md5Only is false, with a second rewind before that
		/// pass.
		/// </summary>
		public static global::Model.Data.Hashes getHashes(Stream stream, bool md5Only)
		{
			long oldPosition = stream.Position;
			global::Model.Data.Hashes res = new global::Model.Data.Hashes();
			
			stream.Seek(0, SeekOrigin.Begin);
			res.MD5 = global::Model.Data.Hashes.BytesToString(GetStreamMD5(stream));
			if (!md5Only)
			{
				stream.Seek(0, SeekOrigin.Begin);
				res.SHA1 = global::Model.Data.Hashes.BytesToString(GetStreamSHA1(stream));
			}

			stream.Seek(oldPosition, SeekOrigin.Begin);
			return res;
		}

		public static global::Model.Data.Hashes getHashes(string name, bool md5Only)
		{
			// FileShare.ReadWrite lets the file be hashed while other handles still hold it open
			// for reading or writing.
			FileStream fs = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			global::Model.Data.Hashes res = getHashes(fs, md5Only);
			fs.Close();

			return res;
		}

		/// <summary>
		/// Copies the document, view, version and external storage files, overwriting the targets;
		/// files missing at the source are skipped, and the hash file is not copied.
		/// </summary>
		protected override void Copy(string oldName, string newName)
		{
			string oldFileName = Path.GetFileNameWithoutExtension(oldName);
			string oldFilePath = Path.GetDirectoryName(oldName);
			string newFileName = Path.GetFileNameWithoutExtension(newName);
			string newFilePath = Path.GetDirectoryName(newName);
			oldFilePath = oldFilePath == null || oldFilePath == string.Empty ? "" : oldFilePath + Path.DirectorySeparatorChar;
			newFilePath = newFilePath == null || newFilePath == string.Empty ? "" : newFilePath + Path.DirectorySeparatorChar;

			if (File.Exists(oldFilePath + oldFileName + DOCUMENT))
				File.Copy(oldFilePath + oldFileName + DOCUMENT, newFilePath + newFileName + DOCUMENT, true);

			if (File.Exists(oldFilePath + oldFileName + VIEW))
				File.Copy(oldFilePath + oldFileName + VIEW, newFilePath + newFileName + VIEW, true);

			if (File.Exists(oldFilePath + oldFileName + VERSION))
				File.Copy(oldFilePath + oldFileName + VERSION, newFilePath + newFileName + VERSION, true);

			if (File.Exists(oldFilePath + oldFileName + EXTSTORAGE))
				File.Copy(oldFilePath + oldFileName + EXTSTORAGE, newFilePath + newFileName + EXTSTORAGE, true);
		}

		/// <summary>
		/// Each existing target is deleted before the move because File.Move with two arguments
		/// throws when the destination exists; a missing source file is skipped.
		/// </summary>
		protected override void Rename(string oldName, string newName)
		{
			string oldFileName = Path.GetFileNameWithoutExtension(oldName);
			string oldFilePath = Path.GetDirectoryName(oldName);
			string newFileName = Path.GetFileNameWithoutExtension(newName);
			string newFilePath = Path.GetDirectoryName(newName);
			oldFilePath = oldFilePath == null || oldFilePath == string.Empty ? "" : oldFilePath + Path.DirectorySeparatorChar;
			newFilePath = newFilePath == null || newFilePath == string.Empty ? "" : newFilePath + Path.DirectorySeparatorChar;

			if (File.Exists(oldFilePath + oldFileName + DOCUMENT))
			{
				if (File.Exists(newFilePath + newFileName + DOCUMENT))
					File.Delete(newFilePath + newFileName + DOCUMENT);
				File.Move(oldFilePath + oldFileName + DOCUMENT, newFilePath + newFileName + DOCUMENT);
			}

			if (File.Exists(oldFilePath + oldFileName + VIEW))
			{
				if (File.Exists(newFilePath + newFileName + VIEW))
					File.Delete(newFilePath + newFileName + VIEW);
				File.Move(oldFilePath + oldFileName + VIEW, newFilePath + newFileName + VIEW);
			}

			if (File.Exists(oldFilePath + oldFileName + VERSION))
			{
				if (File.Exists(newFilePath + newFileName + VERSION))
					File.Delete(newFilePath + newFileName + VERSION);
				File.Move(oldFilePath + oldFileName + VERSION, newFilePath + newFileName + VERSION);
			}

			if (File.Exists(oldFilePath + oldFileName + EXTSTORAGE))
			{
				if (File.Exists(newFilePath + newFileName + EXTSTORAGE))
					File.Delete(newFilePath + newFileName + EXTSTORAGE);
				File.Move(oldFilePath + oldFileName + EXTSTORAGE, newFilePath + newFileName + EXTSTORAGE);
			}
		}

		/// <summary>
		/// Casts each character to a byte, keeping its low 8 bits, hashes the bytes with MD5 and
		/// returns 32 lowercase hex digits, two per digest byte.
		/// </summary>
		private string GetVersionHash(string version)
		{
			System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
			char[] chars = version.ToCharArray();
			byte[] chars_bytes = new byte[chars.Length];
			for (int i = 0; i < chars.Length; i++)
				chars_bytes[i] = (byte)chars[i];
			chars_bytes = md5.ComputeHash(chars_bytes);
			StringBuilder sb = new StringBuilder("");
			foreach (byte b in chars_bytes)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}

		/// <summary>
		/// Returns the version file contents minus their last two characters, or an empty string
		/// when the file is absent, which makes VersionControl fail. A 34-byte file of 32 hex
		/// digits and a line break yields the 32 digits.
		/// </summary>
		private string GetFileVersionHash(string name)
		{
			string fileName = Path.GetFileNameWithoutExtension(name);
			string filePath = Path.GetDirectoryName(name);
			filePath = filePath == null || filePath == string.Empty ? "" : filePath + "/";

			Tracer.WriteLine(filePath + fileName + VERSION);
			if (!File.Exists(filePath + fileName + VERSION))
				return string.Empty;

			FileInfo fInfo = new FileInfo(filePath + fileName + VERSION);
			FileStream fs = new FileStream(filePath + fileName + VERSION, FileMode.Open, FileAccess.Read);
			fs.Seek(0, SeekOrigin.Begin);

			BinaryReader reader = new BinaryReader(fs);
			// Reads as many characters as the file has bytes, which match one-to-one for the hex
			// text SaveVersion writes.
			char[] chars = reader.ReadChars((int)fInfo.Length);
			reader.Close();
			StringBuilder sb = new StringBuilder("");
			for (int i = 0; i < chars.Length - 2; i++)
				sb.Append(chars[i]);
			return sb.ToString();
		}

		/// <summary>
		/// Hashes both program version strings and accepts the file when either digest equals the
		/// stored one.
		/// </summary>
		public override bool VersionControl(string name)
		{
			string fileVersion = GetFileVersionHash(name);
			string programVersion = GetVersionHash(_version);
			string programVersion2 = GetVersionHash(_versionEx);
			return (programVersion == fileVersion) || (programVersion2 == fileVersion); // If version bigger than _version but equals _versionEx
		}

		/// <summary>
		/// Always records the digest of _versionEx, so a file written here passes VersionControl
		/// through its second comparison; StreamWriter replaces any existing file.
		/// </summary>
		public override void SaveVersion(string fileName)
		{
			string version = GetVersionHash(_versionEx);
			StreamWriter sw = new StreamWriter(fileName);
			sw.NewLine = "\r\n"; // the two characters GetFileVersionHash drops, on every platform
			sw.WriteLine(version);
			sw.Close();
		}

		/// <summary>
		/// Returns null when no name.properties entry exists or when reading it fails, and failures
		/// are only logged. The stream starts as Stream.Null so the finally block has something to
		/// close even if GetReadStream throws.
		/// </summary>
		protected override Node ReadProperty(Node node, string name)
		{
			Node nNode = null;
			if (node.Wrapper.FileObjectsCollection.Find(name + ".properties"))
			{
				Stream stream = Stream.Null;
				try
				{
					stream = node.Wrapper.GetReadStream(name + ".properties");
					stream.Seek(0, SeekOrigin.Begin);
					Serializer serializer = new Serializer(typeof(Node));
					nNode = (Node)serializer.Deserialize(stream);
				}
				catch (Exception exception)
				{
					Tracer.WriteLine("[System.Exception]: " + exception.Message);
				}
				finally
				{
					stream.Close();
				}
			}
			return nNode;
		}

		/// <summary>
		/// Reads the whole name.types entry into a buffer sized from the stream length and hands it
		/// to GetTypes. Like ReadProperty, it returns null when the entry is absent or reading
		/// fails.
		/// </summary>
		protected override Node.Memento ReadTypes(Node node, string name)
		{
			Node.Memento mem = null;
			if (node.Wrapper.FileObjectsCollection.Find(name + ".types"))
			{
				Stream stream = Stream.Null;

				try
				{
					stream = node.Wrapper.GetReadStream(name + ".types");
					byte[] pData = new byte[stream.Length];
					stream.Read(pData, 0, pData.Length);
					mem = GetTypes(pData);
				}
				catch (Exception exception)
				{
					Tracer.WriteLine("[System.Exception]: " + exception.Message);
				}
				finally
				{
					stream.Close();
				}
			}

			return mem;
		}

		/// <summary>
		/// Unlike ReadProperty and ReadTypes, this does not check that the entry exists, and it
		/// rethrows any failure after logging it.
		/// </summary>
		protected override GridValue ReadGrid(Node node, string name)
		{
			GridValue grid = null;
			Stream stream = Stream.Null;
			try
			{
				stream = node.Wrapper.GetReadStream(name);
				stream.Seek(0, SeekOrigin.Begin);
				Serializer serializer = new Serializer(typeof(GridValue));
				grid = (GridValue)serializer.Deserialize(stream);
			}
			catch (Exception exception)
			{
				Tracer.WriteLine("[System.Exception]: " + exception.Message);
				throw exception;
			}
			finally
			{
				stream.Close();
			}
			return grid;
		}

		/// <summary>
		/// Order matters here. The old set is deleted first, and the document storage becomes the
		/// wrapper of Common.Data.Root before its external storage is created. The view storage
		/// must be placed in Common.Model.ViewStorage before SaveView writes to it.
		/// </summary>
		public override void New(string name)
		{
			try
			{
				Tracer.Indent();
				Tracer.WriteLine("New", ToString());
				string fileName = Path.GetFileNameWithoutExtension(name);
				string filePath = Path.GetDirectoryName(name);
				filePath = filePath == null || filePath == string.Empty ? "" : filePath + Path.DirectorySeparatorChar;

				// CREATING FOLDER IF NEEDED
				if (string.Empty != filePath && null != filePath)
					System.IO.Directory.CreateDirectory(filePath);

				DeleteFiles(name);
				string documentPathName = filePath + fileName + DOCUMENT;
				IWrapper documentWrapper = Factory.Instance.CreateWrapper();
				documentWrapper.CreateStorage(documentPathName);
				Common.Data.Root.Wrapper = documentWrapper;

				string extFilePathName = filePath + fileName + EXTSTORAGE;
				Common.Data.Root.ExtStorage.Create(extFilePathName);


				string viewPathName = filePath + fileName + VIEW;
				IWrapper viewWrapper = Factory.Instance.CreateWrapper();
				viewWrapper.CreateStorage(viewPathName);
				Common.Model.ViewStorage = viewWrapper;

				Common.View.UpdateSettings();

				SaveView(Common.View);
				SaveVersion(filePath + fileName + VERSION);
				Tracer.Unindent();
			}
			catch (InvalidOperationException exception)
			{
				// XmlSerializer reports serialization failures as InvalidOperationException, which
				// is wrapped as a write failure; an XmlException is shown to the user and
				// rethrown.
				Tracer.WriteLine(exception.Message);
				throw new ModelException("DatabaseModel.Stream.WriteFailed", null, exception);
			}
			catch (XmlException exception)
			{
				Tracer.WriteLine(exception.Message);
				Foundation.SystemClass.ShowMessageBox(exception.Message + "\n\n" + exception.StackTrace, "Error saving database");
				throw;
			}
			catch (Exception exception)
			{
				Tracer.WriteLine(exception.Message + "\n\n" + exception.StackTrace, "Create new database error");
				throw exception;
			}
		}

		/// <summary>
		/// Builds a Node from the document and external storages without assigning it to Common;
		/// the caller stores it. An absent external storage file is created empty rather than
		/// treated as an error, and the node is then passed to GetNode before being returned.
		/// </summary>
		public override Node OpenData(string name)
		{
			try
			{
				Tracer.Indent();
				Tracer.WriteLine("OpenData " + name, ToString());
				string fileName = Path.GetFileNameWithoutExtension(name);
				string filePath = Path.GetDirectoryName(name);
				filePath = filePath == null || filePath == string.Empty ? "" : filePath + Path.DirectorySeparatorChar;

				string documentPathName = filePath + fileName + DOCUMENT;
				string extFilePathName = filePath + fileName + EXTSTORAGE;

				Node node = new Node();

				if (File.Exists(extFilePathName))
					node.ExtStorage.Open(extFilePathName);
				else
					node.ExtStorage.Create(extFilePathName);

				node.Wrapper = Factory.Instance.CreateWrapper();
				node.Wrapper.OpenStorage(documentPathName);
				GetNode(node);
				Tracer.Unindent();
				return node;
			}
			catch (Exception exception)
			{
				Tracer.WriteLine(exception.Message);
				throw;
			}
		}

		/// <summary>
		/// Reads the view from the view storage that OpenStorages opened or New created. Any
		/// failure is logged and replaced by a ModelException that carries no inner exception.
		/// </summary>
		protected View LoadView()
		{
			Tracer.Indent();
			Tracer.WriteLine("LoadView ", ToString());
			Stream stream = Stream.Null;
			View view = null;
			try
			{
				stream = Common.Model.ViewStorage.GetReadStream("view");
				stream.Seek(0, SeekOrigin.Begin);
				Serializer serializer = new Serializer(typeof(View));
				view = (View)serializer.Deserialize(stream);
			}
			catch (Exception exception)
			{
				Tracer.WriteLine(exception.Message);
				throw new ModelException("DeviceFormat.LoadView.Error");
			}
			finally
			{
				stream.Close();
				Tracer.Unindent();
			}
			return view;
		}

		/// <summary>
		/// Writes with XmlSerializer while LoadView reads with Serializer. Exceptions reach the
		/// caller, whose handlers turn them into model errors or message boxes.
		/// </summary>
		protected void SaveView(View view)
		{
			Stream stream = Stream.Null;
			try
			{
				stream = Common.Model.ViewStorage.GetWriteStream("view");
				XmlSerializer serializer = new XmlSerializer(typeof(View));
				serializer.Serialize(stream, view);
			}
			finally
			{
				stream.Close();
			}
		}

		/// <summary>
		/// Any failure is logged and swallowed, so Save completes even when the sorter cannot be
		/// written.
		/// </summary>
		private void SaveSorter()
		{
			Stream stream = Stream.Null;
			try
			{
				stream = Common.Model.ViewStorage.GetWriteStream("sorter");
				XmlSerializer serializer = new XmlSerializer(typeof(GALRALIX.DatabaseModel.Database.SortedData));
				serializer.Serialize(stream, Common.SortedData);
			}
			catch (Exception ex)
			{
				Foundation.Diagnostics.Tracer.WriteLine(ex.Message, "Exception in SaveSorter");
				Foundation.Diagnostics.Tracer.WriteLine(ex.StackTrace, "Exception in SaveSorter");
			}
			finally
			{
				stream.Close();
			}
		}

		/// <summary>
		/// A COMException is logged and leaves the result null, which Open stores as
		/// Common.SortedData; any other exception is rethrown.
		/// </summary>
		private GALRALIX.DatabaseModel.Database.SortedData LoadSorter()
		{
			Stream stream = Stream.Null;
			Database.SortedData sorter = null;
			try
			{
				stream = Common.Model.ViewStorage.GetReadStream("sorter");
				stream.Seek(0, SeekOrigin.Begin);
				Serializer serializer = new Serializer(typeof(GALRALIX.DatabaseModel.Database.SortedData));
				sorter = (GALRALIX.DatabaseModel.Database.SortedData)serializer.Deserialize(stream);
			}

			catch (System.Runtime.InteropServices.COMException exception)
			{
				Tracer.WriteLine(exception.Message);
			}
			catch (Exception exception)
			{
				Tracer.WriteLine(exception.Message);
				throw;
			}
			finally
			{
				stream.Close();
			}

			return sorter;
		}

		/// <summary>
		/// Opens the storages for the whole set before LoadView reads from them, and calls
		/// CloseStorages before rethrowing if anything fails.
		/// </summary>
		public override View OpenView(string name)
		{
			try
			{
				Tracer.Indent();
				Tracer.WriteLine("OpenView " + name, ToString());
				string fileName = Path.GetFileNameWithoutExtension(name);
				string filePath = Path.GetDirectoryName(name);
				filePath = filePath == null || filePath == string.Empty ? "" : filePath + Path.DirectorySeparatorChar;

				string documentPathName = filePath + fileName + DOCUMENT;
				string extFilePathName = filePath + fileName + EXTSTORAGE;
				OpenStorages(name);
				View view = this.LoadView();
				Common.OperationsManager.OnSetMessage("Application.Database.Opening.Validate");

				Tracer.Unindent();

				return view;
			}
			catch (Exception exception)
			{
				Tracer.WriteLine(exception.Message);
				CloseStorages();
				throw;
			}
		}

		/// <summary>
		/// Closes everything under the root through Common.Data.CloseAll before closing the root's
		/// external storage, which OpenData or New opened.
		/// </summary>
		public override void CloseData(Node root)
		{
			Common.OperationsManager.OnSetMessage("Application.Database.Closing");
			Tracer.Indent();
			Tracer.WriteLine("Close",ToString());
			Common.Data.CloseAll(root);
			root.ExtStorage.Close();
			Tracer.Unindent();
		}

		/// <summary>
		/// Only logs and returns when no database is set or its document file is missing. Otherwise
		/// it writes the hashes first, then closes the view, reloads it from storage and writes it
		/// back, closes the storages and rewrites the version file.
		/// </summary>
		public override void CloseView()
		{
			Common.OperationsManager.OnSetMessage("Application.Database.Closing");
			Tracer.Indent();
			Tracer.WriteLine("Close", ToString());

			if (Common.Model.Database == string.Empty)
			{
				Tracer.Unindent();
				return;
			}

			string fileName = Path.GetFileNameWithoutExtension(Common.Model.Database);
			string filePath = Path.GetDirectoryName(Common.Model.Database);
			filePath = filePath == null || filePath == string.Empty ? "" : filePath + Path.DirectorySeparatorChar;

			string dbPathName = filePath + fileName + DOCUMENT;
			if (!File.Exists(dbPathName))
			{
				Tracer.WriteLine("File " + dbPathName + " not exists");
				Tracer.Unindent();
				return;
			}

			// Both files are hashed with MD5 and SHA1, and the two results are serialized one
			// after the other into a single .pds.hash file, which FileMode.Create truncates first;
			// the view file is not covered.
			global::Model.Data.Hashes hashPDS = getHashes(filePath + fileName + DOCUMENT, false);
			global::Model.Data.Hashes hashLDO = getHashes(filePath + fileName + EXTSTORAGE, false);
			FileStream fsHash = new FileStream(filePath + fileName + ".pds.hash", FileMode.Create, FileAccess.Write); // create hash
			XmlSerializer xhs;
			try
			{
				xhs = new XmlSerializer(typeof(global::Model.Data.Hashes));
				xhs.Serialize(fsHash, hashPDS);
				xhs.Serialize(fsHash, hashLDO);
			}
			catch (System.Runtime.InteropServices.ExternalException exception)
			{
				// Only external exceptions are absorbed here; any other failure leaves CloseView
				// after the finally block closes the hash file.
				Tracer.WriteLine(exception.Message);
				Tracer.WriteLine(exception.StackTrace);
			}
			finally
			{
				fsHash.Close();
			}

			Common.View.Close();

			View view = this.LoadView();

			try
			{
				this.SaveView(view);
			}
			catch (InvalidOperationException exception)
			{
				Tracer.WriteLine(exception.Message);
				throw new ModelException("DatabaseModel.Stream.WriteFailed", null, exception);
			}
			catch (XmlException exception)
			{
				Tracer.WriteLine(exception.Message);
				Foundation.SystemClass.ShowMessageBox(exception.Message + "\n\n" + exception.StackTrace, "Error saving database");
				throw;
			}

			// The storages close only after the view is saved, and the version file is rewritten
			// last, so a later VersionControl on this set passes.
			CloseStorages();
			SaveVersion(filePath + fileName + VERSION);
			Tracer.Unindent();
		}

		/// <summary>
		/// The view must open first because it opens the storages the data and sorter are read
		/// from; they are closed again when the data or the sorter fails to load.
		/// </summary>
		public override void Open(string name)
		{
			Common.OperationsManager.OnSetMessage("Application.Database.Opening");
			Common.View = this.OpenView(name);
			Common.OperationsManager.OnSetMessage("Application.Database.Opening.Data");
			try
			{
				Common.Data.Root = this.OpenData(name);
				Common.SortedData = LoadSorter();
			}
			catch
			{
				CloseStorages();
				throw;
			}
			// Runs only after both the data tree and the sorter have loaded; on failure the catch
			// block has already closed the storages and rethrown.
			Common.View.UpdateData();
		}

		/// <summary>
		/// The value returned by ClearDatabase decides the path taken. In the changed branch, Open
		/// reloads Common.SortedData from storage, so SaveSorter then writes the sorter as it was
		/// read back; otherwise it writes the sorter held in memory.
		/// </summary>
		public override void Save(string name)
		{
			try
			{
				Tracer.Indent();
				Tracer.WriteLine("Save", ToString());
				Common.OperationsManager.OnSetMessage("Application.Database.Saving");

				bool dbChanged = ClearDatabase();

				string fileName = Path.GetFileNameWithoutExtension(name);
				string filePath = Path.GetDirectoryName(name);
				filePath = filePath == null || filePath == string.Empty ? "" : filePath + Path.DirectorySeparatorChar;

				string dbPathName = filePath + fileName + DOCUMENT;

				// When ClearDatabase changed the database, the view is saved with the settings of
				// the cleared tree, and the database is closed and reopened.
				if (dbChanged)
				{
					Common.View.UpdateSettings();
					SaveView(Common.View);
					Close();
					Open(name);
				}
				else
					SaveView(Common.View);

				SaveSorter();

				Tracer.Unindent();
			}
			catch (InvalidOperationException exception)
			{
				Tracer.WriteLine(exception.Message);
				throw new ModelException("DatabaseModel.Stream.WriteFailed", null, exception);
			}
			catch (XmlException exception)
			{
				Tracer.WriteLine(exception.Message);
				Foundation.SystemClass.ShowMessageBox(exception.Message + "\n\n" + exception.StackTrace, "Error saving database");
				throw;
			}
		}

		/// <summary>
		/// Backs up the main file under its extension plus .backup, and the view, hash, version and
		/// external storage files under fixed .backup names, then returns the main backup path.
		/// Earlier backups are deleted first because File.Copy without overwrite throws on an
		/// existing target. It also throws when any of the five source files is missing.
		/// </summary>
		public override string SaveAsObsolete(string name)
		{
			//Convert from service
			string ext = "";
			// A database being converted from another service keeps the extension ServiceToExt
			// gives; otherwise the document extension is used, so C:\db\case.pds yields
			// C:\db\case.pds.backup.
			if (Common.Model.ConvertFromService != ServiceEnum.NONE)
				ext = Model.ServiceToExt(Common.Model.ConvertFromService);
			else
				ext = DOCUMENT;

			string dbFile = Path.GetFileNameWithoutExtension(name);
			// Repeated .backup suffixes are stripped, e.g. case.backup.backup.pds becomes case, so
			// a backup of a backup reuses the first base name.
			while (dbFile.EndsWith(OBSOLETE))
				dbFile = dbFile.Substring(0, dbFile.Length - OBSOLETE.Length);

			string dbPath = Path.GetDirectoryName(name);
			dbPath = dbPath == null || dbPath == string.Empty ? "" : dbPath + Path.DirectorySeparatorChar;

			if (File.Exists(dbPath + dbFile + ext + OBSOLETE))
				File.Delete(dbPath + dbFile + ext + OBSOLETE);

			if (File.Exists(dbPath + dbFile + ".viw.backup"))
				File.Delete(dbPath + dbFile + ".viw.backup");

			if (File.Exists(dbPath + dbFile + ext + ".hash.backup"))
				File.Delete(dbPath + dbFile + ext + ".hash.backup");

			if (File.Exists(dbPath + dbFile + ".vrs.backup"))
				File.Delete(dbPath + dbFile + ".vrs.backup");

			if (File.Exists(dbPath + dbFile + ".ldo.backup"))
				File.Delete(dbPath + dbFile + ".ldo.backup");

			File.Copy(dbPath + dbFile + ext, dbPath + dbFile + ext + OBSOLETE);

			File.Copy(dbPath + dbFile + VIEW, dbPath + dbFile + ".viw.backup");
			// With the document extension this copies case.pds.hash, the file CloseView writes.
			File.Copy(dbPath + dbFile + ext + HASH, dbPath + dbFile + ext + ".hash.backup");
			File.Copy(dbPath + dbFile + VERSION, dbPath + dbFile + ".vrs.backup");
			File.Copy(dbPath + dbFile + EXTSTORAGE, dbPath + dbFile + ".ldo.backup");

			return dbPath + dbFile + ext + OBSOLETE;
		}

		/// <summary>
		/// Removes every file of the set that DeleteFiles knows, ignoring absent ones.
		/// </summary>
		public override void Cleanup(string name)
		{
			DeleteFiles(name);
		}

		/// <summary>
		/// _version and _versionEx are the two version strings VersionControl accepts; only
		/// _versionEx is written.
		/// </summary>
		const string OBSOLETE = ".backup";
		const string _version = "1.2.4.0";
		const string _versionEx = "1.3.0.0";
		public const string DOCUMENT = ".pds";
		const string VIEW = ".viw";
		const string HASH = ".hash";
		const string VERSION = ".vrs";
		public const string EXTSTORAGE = ".ldo";

		/// <summary>
		/// Shared by all GetTypes calls on this instance.
		/// </summary>
		Serializer serializer = new Serializer(typeof(Node.Memento));
		#endregion
	}
}
