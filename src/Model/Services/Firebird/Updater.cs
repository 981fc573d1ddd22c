using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;

using FirebirdSql.Data.FirebirdClient;

using Foundation.Diagnostics;

using Model.Data;
using Model.Data.Storage;
using Model.Data.Storage.Firebird;
using Model.Utils;
using Model.Data.Firebird;
using Model.Data.Firebird.Utils;

namespace Model.Services.Firebird
{
	public class Updater : Model.Services.Updater
	{
		#region Fields
		private StorageModel model_;

		/// <summary>
		/// Empty means not yet read; LatestDBVersion fills it on first use.
		/// </summary>
		private string latestDBVersion_ = string.Empty;

		/// <summary>
		/// Settings for the embedded server type, with dialect 3, no pooling and UTF8; each method
		/// appends the linked file path after "Database=".
		/// </summary>
		private const string connectionString_ =
				"ServerType=1;" +
				"User=SYSDBA;" +
				"Password=PASSWORD_PLACEHOLDER;" +
				"Dialect=3;" +
				"Pooling=false;" +
				"Charset=UTF8;" +
				"Database=";
		#endregion // fields

		#region Properties

		/// <summary>
		/// Read once from the embedded script and then cached; a failed read throws and leaves the
		/// cache empty, so the next access tries again.
		/// </summary>
		public string LatestDBVersion
		{
			get
			{
				if (latestDBVersion_ == string.Empty)
				{
					latestDBVersion_ = GetLatestDBVersion();
				}

				return latestDBVersion_;
			}
		}
		#endregion // Properties

		#region IUpdater Members
		public override bool CanUpdate(string path)
		{
			string filePath = string.Empty;
			FileLinker.FileLinker.GetFileLink(path, out filePath);

			string fullPath = connectionString_ + filePath;

			FbConnection connection = new FbConnection(fullPath);
			bool canUpdate = false;
			string minDBVersionString = "1.0.0.2";
			try
			{
				connection.Open();

				ServiceEnum serviceInFile = ServiceEnum.Other;
				string currentDBVersionString = String.Empty;
				FirebirdCaseWrapper.GetVersion(connection, ref serviceInFile, ref currentDBVersionString);
				Trace.WriteLine(currentDBVersionString, "Current database version = ");
				if (currentDBVersionString.CompareTo(minDBVersionString) <= 0)
				{
					canUpdate = false;
					return canUpdate;
				}
				 canUpdate = true;
				 return canUpdate;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message, "Message");
				Trace.WriteLine(ex.StackTrace, "StackTrace");
			}
			finally
			{
				if (connection != null)
				{
					connection.Close();
					connection.Dispose();
					connection = null;
				}
			}

			return canUpdate;
		}

		/// <summary>
		/// True only when the stored version sorts before LatestDBVersion; an equal, later or
		/// unreadable version yields false.
		/// </summary>
		public override bool NeedToUpdate(string path)
		{
			string filePath = string.Empty;
			FileLinker.FileLinker.GetFileLink(path, out filePath);

			string fullPath = connectionString_ + filePath;

			FbConnection connection = new FbConnection(fullPath);
			bool needToUpdate = false;
			try
			{
				connection.Open();

				ServiceEnum serviceInFile = ServiceEnum.Other;
				string currentDBVersionString = String.Empty;
				FirebirdCaseWrapper.GetVersion(connection, ref serviceInFile, ref currentDBVersionString);
				Trace.WriteLine(currentDBVersionString, "Current database version = ");
				if (currentDBVersionString.CompareTo(LatestDBVersion) < 0)
				{
					needToUpdate = true;
					return needToUpdate;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message, "Message");
				Trace.WriteLine(ex.StackTrace, "StackTrace");
			}
			finally
			{
				if (connection != null)
				{
					connection.Close();
					connection.Dispose();
					connection = null;
				}
			}

			return needToUpdate;
		}

		public override void Run(string path)
		{
			string filePath = string.Empty;
			FileLinker.FileLinker.GetFileLink(path, out filePath);

			string fullPath = connectionString_ + filePath;

			FbConnection connection = new FbConnection(fullPath);
			try
			{
				// The access mode changes before the connection opens; the finally block sets it
				// back through the link.
				ModelUtils.SetAccessMode(connectionString_ + filePath, false);
				connection.Open();
				model_.Open(path);
				string[] resourceFiles;
				ServiceEnum serviceInFile = ServiceEnum.Other;
				string currentDBVersionString = String.Empty;
				// currentDBVersionString keeps the version read before any script runs, and the
				// hash decision below uses it.
				FirebirdCaseWrapper.GetVersion(connection, ref serviceInFile, ref currentDBVersionString);

				List<string> updateFiles = PrepareUpdateFiles(out resourceFiles, ref currentDBVersionString);

				bool dataIsValid = true;

				Assembly assembly = Assembly.GetAssembly(typeof(StorageModel));
				foreach (string updateFileName in updateFiles)
				{
					// Each script is read from the assembly's embedded resources by its full name
					// and run on the raw connection, in sorted order.
					using (Stream stream = assembly.GetManifestResourceStream(updateFileName))
					{
						FirebirdCaseWrapper.ExecuteScript(connection, stream);
						if (updateFileName.Contains("1.0.0.6"))
						{
							dataIsValid = FirebirdCaseWrapper.ValidateTables(model_);
							UpdateBadStringsToUnicode(connection);
							UpdateDateTimeFields(connection);	
							if (dataIsValid)
							{
								List<KeyValuePair<string, int>> gridsHashes = FirebirdCaseWrapper.CalculateHashForGrids(model_);
								foreach (KeyValuePair<string, int> keyValuePair in gridsHashes)
								{
									FirebirdCaseWrapper.SetGridHash(model_, keyValuePair.Value, keyValuePair.Key);
								}
							}
						}
					}
				}

				if (dataIsValid)
				{
					if (serviceInFile == ServiceEnum.DeviceSeizure && (currentDBVersionString.CompareTo("1.0.1.1") < 0)
					|| serviceInFile == ServiceEnum.LogicalEvidence && (currentDBVersionString.CompareTo("1.0.1.2") < 0))
					{
						FirebirdCaseWrapper.UpdateTableHash(model_, FirebirdCaseWrapper.CalculateGlobalDatabaseHash(model_));
					}
				}
				model_.Close();
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.Message, "Message");
				Trace.WriteLine(ex.StackTrace, "StackTrace");
				// The model is closed before the exception is rethrown; the connection and access
				// mode are handled in finally.
				model_.Close();
				throw;
			}
			finally
			{
				if (connection != null)
				{
					connection.Close();
					connection.Dispose();
					connection = null;
				}
				// The file made writable is reached through its link again, as opening the model
				// deletes the link.
				FileLinker.FileLinker.GetFileLink(path, out filePath);
				ModelUtils.SetAccessMode(connectionString_ + filePath, true);
				FileLinker.FileLinker.DeleteFileLink();
			}
		}

		public void SetModel(StorageModel model)
		{
			model_ = model;
		}

		#endregion // IUpdater Members

		#region utilities

		private List<string> PrepareUpdateFiles(out string[] resourceFiles, ref string fromDBVersion)
		{
			StringBuilder fileName = new StringBuilder("Model.FirebirdModel.Scripts.UpdateTo_");

			fileName.Append(fromDBVersion + ".sql");

			StringBuilder finalFileName = new StringBuilder("Model.FirebirdModel.Scripts.UpdateTo_");
			finalFileName.Append(LatestDBVersion + ".sql");

			Assembly assembly = Assembly.GetAssembly(typeof(StorageModel));
			resourceFiles = assembly.GetManifestResourceNames();
			List<String> updateFiles = GetUpdatesFiles(resourceFiles, fileName.ToString(), finalFileName.ToString());
			if (!updateFiles.Contains(finalFileName.ToString()))
			{
				throw new ModelException("Model.Error.UpdateNotFound");
			}
			return updateFiles;
		}

		/// <summary>
		/// Takes the text between the single "EXECUTE PROCEDURE SET_VERSION('" marker and the next
		/// quote. No marker, several markers, or a script that begins with the marker (so the empty
		/// first piece is dropped) all throw. Errors are traced and rethrown.
		/// </summary>
		private string GetLatestDBVersion()
		{
			String finalFileName = "Model.FirebirdModel.Scripts.DeviceSeizure.sql";
			string latestVersion = string.Empty;
			try
			{
				Assembly assembly = Assembly.GetAssembly(typeof(StorageModel));
				using (Stream stream = assembly.GetManifestResourceStream(finalFileName))
				{
					using (TextReader tr = new StreamReader(stream, Encoding.ASCII))
					{
						string allScriptText = tr.ReadToEnd();
						string[] split1 = allScriptText.Split(new string[] { "EXECUTE PROCEDURE SET_VERSION('" }, StringSplitOptions.RemoveEmptyEntries);
						if (split1.Length == 2)
						{
							string[] split2 = split1[split1.Length - 1].Split(new string[] { "'" }, StringSplitOptions.RemoveEmptyEntries);
							if (split2.Length > 0)
							{
								latestVersion = split2[0];
							}
							else
							{
								throw new Exception("Can't find DB version in the DeviceSeizure.sql script!");
							}
						}
						else
						{
							throw new Exception("Can't find DB version in the DeviceSeizure.sql script!");
						}
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.WriteLine("Case conversion failed.");
				Tracer.WriteLine(String.Format("Message : ({0}). Stack trace : ({1})", ex.Message, ex.StackTrace));
				throw;
			}

			return latestVersion;
		}

		/// <summary>
		/// Keeps names containing UpdateTo_ that sort after the start script, which is itself
		/// excluded, and up to and including the final script, then sorts them so the oldest runs
		/// first.
		/// </summary>
		private List<string> GetUpdatesFiles(string[] resourceFiles, string fromFileName, string toFileName)
		{
			List<string> updatesFiles = new List<string>();
			foreach (string file in resourceFiles)
			{
				if (file.Contains("UpdateTo_")
					&& file.CompareTo(fromFileName) > 0
					&& file.CompareTo(toFileName) <= 0)
				{
					updatesFiles.Add(file);
				}
			}

			updatesFiles.Sort();
			return updatesFiles;
		}

		/// <summary>
		/// Repeatedly takes one record matching CRYPTED = 0 until GetRawData returns an id of zero
		/// or less; because each pass asks the same condition, progress depends on a rewritten
		/// record no longer matching it. Bytes are read as ASCII, so non-ASCII bytes become '?'. A
		/// terminating NUL is added and the text is stored as UTF-16 little-endian, so "AB" becomes
		/// six bytes.
		/// </summary>
		private void UpdateBadStringsToUnicode(FbConnection connection)
		{
			string condition = "CRYPTED = 0";
			DataCryptType cryptType = DataCryptType.Crypt_None;
			int dataType = 0;
			byte[] bytes = new byte[0];
			int id = -1;
			do
			{
				id = FirebirdCaseWrapper.GetRawData(connection, condition, out bytes, out cryptType, out dataType);
				if (id <= 0) break;
				StringBuilder sb = new StringBuilder(Encoding.ASCII.GetString(bytes));
				sb.Append('\0');
				byte[] unicodeBytes = Encoding.Unicode.GetBytes(sb.ToString());
				FirebirdCaseWrapper.UpdateData(connection, id, (DataType)dataType, unicodeBytes, DataCryptType.Crypt_Full_Final);
			}
			while (id > 0);
		}

		/// <summary>
		/// For each record matching the type condition, the stored bytes are extended by four zero
		/// bytes and written back with the same crypt type, so an 8-byte value becomes 12 bytes.
		/// </summary>
		private void UpdateDateTimeFields(FbConnection connection)
		{
			string condition = "\"TYPE\" = 8";
			List<int> ids = FirebirdCaseWrapper.GetDataIds(connection, condition);
			foreach (int id in ids)
			{
				StringBuilder request = new StringBuilder("id =");
				request.Append(id);
				DataCryptType cryptType = DataCryptType.Crypt_None;
				int dataType = 0;
				byte[] bytes = new byte[0];
				FirebirdCaseWrapper.GetData(connection, request.ToString(), out bytes, out cryptType, out dataType);
				byte[] addBytes = new byte[bytes.GetLength(0) + 4];
				Array.Copy(bytes, addBytes, bytes.GetLength(0));
				FirebirdCaseWrapper.UpdateData(connection, id, (DataType)dataType, addBytes, cryptType);
			}
		}

		#endregion // utilities
	}

}
