using System.Collections.Generic;

namespace Model.Data
{
	/// <summary>
	/// Path of a tree node: its id and name, and the path of its parent.
	/// </summary>
	public class TreePath
	{
		#region Events
		public delegate void SetNameEventHandler(string name);
		/// <summary>
		/// Raised when the node's name is changed through FullBaseName.
		/// </summary>
		public event SetNameEventHandler SetName;
		#endregion

		#region Fields
		private int id_;
		private string name_;
		private TreePath parent_ = null;
		#endregion

		public TreePath(int id, string name)
		{
			id_ = id;
			name_ = name;
		}

		/// <summary>
		/// Adds the path above the topmost part, so parts can be added from the node up to the
		/// root.
		/// </summary>
		public void AddParent(TreePath parent)
		{
			TreePath top = this;
			while (top.parent_ != null)
				top = top.parent_;
			top.parent_ = parent;
		}

		/// <summary>
		/// The node's own name. Setting it raises SetName so the owner can store the new name.
		/// </summary>
		public string FullBaseName
		{
			get { return name_; }
			set
			{
				name_ = value;
				if (SetName != null)
					SetName(value);
			}
		}

		/// <summary>
		/// The ids from the root down to this node.
		/// </summary>
		public List<int> ToArray()
		{
			List<int> ids = (parent_ == null) ? new List<int>() : parent_.ToArray();
			ids.Add(id_);
			return ids;
		}
	}
}
