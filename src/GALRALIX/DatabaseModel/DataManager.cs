using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using Model.Data;

using GALRALIX.DatabaseModel.Collections;
using GALRALIX.DatabaseModel.Database;
using GALRALIX.DatabaseModel.Storage;

using Row = GALRALIX.DatabaseModel.Database.Row;

namespace GALRALIX.DatabaseModel
{
	/// <summary>
	/// The data tree of the open case (Common.Data). Nodes and their properties and types go to
	/// the .pds as they are added, one storage per node (see Node).
	/// </summary>
	public class DataManager
	{
		const string prColumnName = "Name";
		const string prColumnValue = "Value";

		private Node root_ = new Node();

		/// <summary>
		/// Highest number used as a PhisicalName in the tree. Names are numbered through the whole
		/// tree, so no node's streams meet another's, and in the order the nodes were added, which
		/// is the order they are read back in.
		/// </summary>
		private int lastName_ = 0;

		// ---------------------------------------

		public Node Root
		{
			get { return root_; }
			set
			{
				root_ = value;
				lastName_ = LastName(value);
			}
		}

		private int LastName(Node node)
		{
			int last = 0;
			int.TryParse(node.PhisicalName, out last);
			foreach (Node n in node.Nodes)
				last = Math.Max(last, LastName(n));
			return last;
		}

		// ---------------------------------------

		/// <summary>
		/// Adds a node under parent with a storage of its own; folder tells folders from data nodes,
		/// which are stored alike. Its types are stored by SetTypes.
		/// </summary>
		public Node AddNode(string title, Node parent, IconType type, bool folder)
		{
			Node node = new Node(title, type);
			node.PhisicalName = (++lastName_).ToString("D8");
			node.ExtStorage = parent.ExtStorage;
			// STGM_CREATE | STGM_READWRITE | STGM_SHARE_EXCLUSIVE
			node.Wrapper = Factory.Instance.CreateWrapper(parent.Wrapper.Storage.CreateStorage(node.PhisicalName, 0x00001012));
			parent.Add(node);
			return node;
		}

		/// <summary>
		/// Adds a device node, a folder under the root.
		/// </summary>
		public Node AddNode(string title, bool folder)
		{
			return AddNode(title, root_, IconType.Folder, folder);
		}

		public NodesCollection GetNodes(Node node)
		{
			return node.Nodes;
		}

		/// <summary>
		/// Appends a Name/Value row to the grid of node.Property. Whole numbers are stored as
		/// numbers, DateTime as a date, anything else as its text. SaveProperty stores them.
		/// </summary>
		public void AddProperty(string name, Node node, object value)
		{
			if (node.Property == null)
			{
				node.Property = new Node();
				GridValue grid = new GridValue(node.Property);
				node.Property.DataEntity = grid;
				grid.AddColumn(prColumnName);
				grid.AddColumn(prColumnValue);
			}

			GridValue gv = (GridValue)node.Property.DataEntity;
			Row row = gv.AddRow();
			gv.AddValue(gv.Columns[prColumnName], row, name, DataType.Text);

			if (value is DateTime)
			{
				DateTime time = (DateTime)value;
				DateTimeDS date = new DateTimeDS(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, time.Millisecond, 0);
				gv.AddValue(gv.Columns[prColumnValue], row, date, DataType.DateTime);
			}
			else if (value is int || value is uint)
				gv.AddValue(gv.Columns[prColumnValue], row, Convert.ToInt32(value), DataType.Number);
			else
				gv.AddValue(gv.Columns[prColumnValue], row, value.ToString(), DataType.Text);
		}

		/// <summary>
		/// Stores node.Property in the stream PhisicalName + ".properties".
		/// </summary>
		public void SaveProperty(Node node)
		{
			if (node.Property == null)
				return;

			Save(node, node.PhisicalName + ".properties", typeof(Node), node.Property);
		}

		/// <summary>
		/// Stores what the node is, its Node.Memento, in the stream PhisicalName + ".types", and
		/// its grid, if it has one, in the stream PhisicalName.
		/// </summary>
		public void SetTypes(Node node)
		{
			Save(node, node.PhisicalName + ".types", typeof(Node.Memento), new Node.Memento(node));

			if (node.IsGrid())
				Save(node, node.PhisicalName, typeof(GridValue), node.DataEntity);
		}

		private void Save(Node node, string name, Type type, object data)
		{
			Stream stream = Stream.Null;
			try
			{
				stream = node.Wrapper.GetWriteStream(name);
				new XmlSerializer(type).Serialize(stream, data);
			}
			finally
			{
				stream.Close();
			}
		}

		// ---------------------------------------

		/// <summary>
		/// Depth-first search of node and its descendants; null when no node has the id.
		/// </summary>
		public Node FindNode(int id, Node node)
		{
			if (node.id == id)
				return node;

			foreach (Node n in node.Nodes)
			{
				Node found = FindNode(id, n);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Adds all descendants of node, not node itself, to nodes.
		/// </summary>
		public void GetAllSubNodes(Node node, ref NodesCollection nodes)
		{
			foreach (Node n in node.Nodes)
			{
				nodes.Add(n);
				GetAllSubNodes(n, ref nodes);
			}
		}

		/// <summary>
		/// Closes the storages of node and its descendants, the children first.
		/// </summary>
		public void CloseAll(Node node)
		{
			foreach (Node n in node.Nodes)
				CloseAll(n);

			if (node.Wrapper != null)
				node.Wrapper.CloseStorage();
		}

		/// <summary>
		/// A name for a new stream of wrapper made from fileName: at most 24 characters (an OLE2
		/// name holds 31), with '_' for the characters a name may not hold, and a number added
		/// when the storage has the name already.
		/// </summary>
		public string CorrectName(string fileName, IWrapper wrapper)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in fileName)
				sb.Append((c < 32 || "\\/:!".IndexOf(c) >= 0) ? '_' : c);

			string name = sb.ToString();
			if (name.Length > 24)
				name = name.Substring(0, 24);

			string result = name;
			for (int i = 1; wrapper.FileObjectsCollection.Find(result); i++)
				result = name + "." + i;
			return result;
		}

		// ---------------------------------------

		public global::Model.Data.DataType ConvertType(DataType type)
		{
			switch (type)
			{
				case DataType.Text: return global::Model.Data.DataType.String;
				case DataType.RtfText: return global::Model.Data.DataType.RtfText;
				case DataType.MailText: return global::Model.Data.DataType.MailText;
				case DataType.Number: return global::Model.Data.DataType.Number;
				case DataType.DateTime: return global::Model.Data.DataType.Date;
				case DataType.Image: return global::Model.Data.DataType.Image;
				case DataType.Sound: return global::Model.Data.DataType.Sound;
				default: return global::Model.Data.DataType.Binary;
			}
		}

		/// <summary>
		/// A node or row counts as checked when its box is checked or partly checked.
		/// </summary>
		public bool GetNodeChecked(Node node)
		{
			return node.Settings.CheckState != CheckState.Unchecked;
		}

		public bool GetRowChecked(Row row)
		{
			return row.Settings.CheckState != CheckState.Unchecked;
		}

		public CheckState GetNodeState(Node node)
		{
			return node.Settings.CheckState;
		}
	}
}
