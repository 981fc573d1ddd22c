using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

using GALRALIX.DatabaseModel.Database;
using GALRALIX.DatabaseModel.Storage;

namespace GALRALIX.DatabaseModel.Disk
{
	/// <summary>
	/// Case format 1.2.1: reads the node tree of the .pds (one storage per node, named by its
	/// PhisicalName, see Node), opens and closes the view storage, and runs Close, Save As, the
	/// removal of deleted nodes and the restore of the obsolete-format backup. The file set itself
	/// is given by the derived format.
	/// </summary>
	public abstract class FastFormat1_2_1 : IDBFormat, ICurrentFormat
	{
		protected AAbortObserver abortObserver_;

		#region Functions of the derived format

		protected abstract Node.Memento GetTypes(byte[] dataBuffer);
		protected abstract void Copy(string oldName, string newName);
		protected abstract void Rename(string oldName, string newName);
		public abstract bool VersionControl(string name);
		public abstract void SaveVersion(string fileName);
		protected abstract Node ReadProperty(Node node, string name);
		protected abstract Node.Memento ReadTypes(Node node, string name);
		protected abstract GridValue ReadGrid(Node node, string name);
		public abstract void New(string name);
		public abstract Node OpenData(string name);
		public abstract View OpenView(string name);
		public abstract void CloseData(Node root);
		public abstract void CloseView();
		public abstract void Open(string name);
		public abstract void Save(string name);
		public abstract string SaveAsObsolete(string name);
		public abstract void Cleanup(string name);

		#endregion
		#region Hashes

		public static byte[] GetStreamMD5(Stream stream)
		{
			return MD5.Create().ComputeHash(stream);
		}

		public static byte[] GetStreamSHA1(Stream stream)
		{
			return SHA1.Create().ComputeHash(stream);
		}

		#endregion
		#region Data tree

		/// <summary>
		/// Reads the children of node from its storage, each with its types, properties and grid,
		/// and their children in turn. Names are numbers of equal width, so sorting them gives the
		/// order the nodes were added in.
		/// </summary>
		protected void GetNode(Node node)
		{
			node.Wrapper.EnumIStorageObject();

			List<string> names = new List<string>();
			foreach (FileObject fileObject in node.Wrapper.FileObjectsCollection)
			{
				if (fileObject.FileType == FileType.Storage)
					names.Add(fileObject.FileName);
			}
			names.Sort(string.CompareOrdinal);

			foreach (string name in names)
			{
				Node child = new Node();
				child.PhisicalName = name;
				child.ExtStorage = node.ExtStorage;
				child.Wrapper = Factory.Instance.CreateWrapper(node.Wrapper.Storage.OpenStorage(name, (uint)(Win32.STGM.STGM_READWRITE | Win32.STGM.STGM_SHARE_EXCLUSIVE)));

				Node.Memento memento = ReadTypes(child, name);
				if (memento != null)
					memento.SetTo(child);

				child.Property = ReadProperty(child, name);

				if (child.Wrapper.FileObjectsCollection.Find(name))
				{
					GridValue grid = ReadGrid(child, name);
					grid.parent = child;
					foreach (Row row in grid.Rows)
					{
						foreach (Value value in row.Values)
							value.Node = child;
					}
					child.DataEntity = grid;
				}

				node.Add(child);
				GetNode(child);
			}
		}

		/// <summary>
		/// Removes the nodes marked deleted, with their storages. True when any node went.
		/// </summary>
		protected bool ClearDatabase()
		{
			return ClearNode(Common.Data.Root);
		}

		private bool ClearNode(Node node)
		{
			bool changed = false;
			foreach (Node child in new List<Node>(node.Nodes))
			{
				if (child.Deleted)
				{
					Common.Data.CloseAll(child);
					node.Wrapper.Delete(child.PhisicalName);
					node.Nodes.Remove(child);
					changed = true;
				}
				else if (ClearNode(child))
					changed = true;
			}
			return changed;
		}

		#endregion
		#region Storages

		/// <summary>
		/// Opens the view storage (.viw) of the case name as Common.Model.ViewStorage.
		/// </summary>
		protected void OpenStorages(string name)
		{
			string fileName = Path.GetFileNameWithoutExtension(name);
			string filePath = Path.GetDirectoryName(name);
			filePath = filePath == null || filePath == string.Empty ? "" : filePath + Path.DirectorySeparatorChar;

			IWrapper viewWrapper = Factory.Instance.CreateWrapper();
			viewWrapper.OpenStorage(filePath + fileName + ".viw");
			viewWrapper.EnumIStorageObject();
			Common.Model.ViewStorage = viewWrapper;
		}

		protected void CloseStorages()
		{
			if (Common.Model.ViewStorage != null)
			{
				Common.Model.ViewStorage.CloseStorage();
				Common.Model.ViewStorage = null;
			}
		}

		#endregion
		#region IDBFormat

		void IDBFormat.DeleteFiles(string name)
		{
			Cleanup(name);
		}

		/// <summary>
		/// Closes the data tree, then the view (CloseView needs the data files closed to hash them),
		/// and leaves an empty root for the next case. Does nothing harmful when no case is open.
		/// </summary>
		public virtual void Close()
		{
			CloseData(Common.Data.Root);
			CloseView();
			Common.Data.Root = new Node();
		}

		/// <summary>
		/// Saves and closes the open case, copies its files to the new name and opens the copy.
		/// </summary>
		public virtual void SaveAs(string oldName, string newName)
		{
			Common.View.UpdateSettings();
			Save(oldName);
			Close();
			Copy(oldName, newName);
			Open(newName);
		}

		/// <summary>
		/// Puts back the copies SaveAsObsolete made of the case name: each ".backup" file found
		/// replaces its file.
		/// </summary>
		public virtual void UnSaveObsolete(string name)
		{
			string fileName = Path.GetFileNameWithoutExtension(name);
			string filePath = Path.GetDirectoryName(name);
			filePath = filePath == null || filePath == string.Empty ? "" : filePath + Path.DirectorySeparatorChar;
			string ext = Path.GetExtension(name);

			foreach (string file in new string[] { ext, ".viw", ext + ".hash", ".vrs", ".ldo" })
			{
				string target = filePath + fileName + file;
				if (File.Exists(target + ".backup"))
				{
					if (File.Exists(target))
						File.Delete(target);
					File.Move(target + ".backup", target);
				}
			}
		}

		/// <summary>
		/// Takes the open case back to its obsolete-format backup and opens that.
		/// </summary>
		public virtual void Rollback()
		{
			string name = Common.Model.Database;
			Close();
			UnSaveObsolete(name);
			Open(name);
		}

		#endregion
	}
}
