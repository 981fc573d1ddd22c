using System;
using System.Collections.Generic;

using Model.Data.Storage.Old;

using NodeModel = GALRALIX.DatabaseModel.Database.Node;

namespace Model.Data.Old
{
	/// <summary>
	/// Tree item backed by a database Node without data (a folder), or by no node at all (the
	/// empty root). Its children are built from the node's child nodes when first requested.
	/// </summary>
	public class TreeItem : Model.Data.TreeItem
	{
		protected StorageModel model_;
		protected NodeModel node_ = null;

		/// <summary>
		/// Number of children, -1 until they are read.
		/// </summary>
		private int childCount_ = -1;

		public TreeItem(StorageModel model, NodeModel node, TreeItem parent, string title, Meaning meaning, DataType type)
			: base(parent, meaning, ModelType.Undefined, type, new Counters())
		{
			model_ = model;
			node_ = node;

			if (node != null)
				id_ = node.id;

			treePath_ = new TreePath(id_, title);
			if (parent != null)
				treePath_.AddParent(parent.GetPath());
		}

		protected TreeItem(StorageModel model,
						   NodeModel node,
						   TreeItem parent,
						   string title,
						   Meaning meaning,
						   DataType type,
						   IconType icon,
						   Counters counters,
						   CheckState state)
			: base(parent, meaning, ModelType.Undefined, type, counters)
		{
			model_ = model;
			node_ = node;
			id_ = node.id;
			icon_ = icon;
			checkState_ = state;

			treePath_ = new TreePath(id_, title);
			treePath_.AddParent(parent.GetPath());
		}

		/// <summary>
		/// The item's own id is its node's; parentId is the id of the parent node.
		/// </summary>
		public static TreeItem FromData(StorageModel model,
										NodeModel node,
										TreeItem parent,
										int parentId,
										string title,
										Meaning meaning,
										DataType type,
										IconType icon,
										Counters counters,
										CheckState state)
		{
			return new TreeItem(model, node, parent, title, meaning, type, icon, counters, state);
		}

		public NodeModel Node
		{
			get
			{
				return node_;
			}
		}

		public override int SubItemsCount
		{
			get
			{
				if (childCount_ == -1)
					childCount_ = (node_ == null) ? 0 : node_.Nodes.Count;
				return childCount_;
			}
		}

		public override Hashes Hashes
		{
			get
			{
				return null;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override InternalInfo InternalInfo
		{
			get
			{
				return null;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override IconType Icon
		{
			get
			{
				return icon_;
			}
			set
			{
				icon_ = value;
			}
		}

		public override Model.Data.Properties Properties
		{
			get
			{
				if (properties_ == null && node_ != null)
				{
					properties_ = new Properties(node_);
				}

				return properties_;
			}
			set
			{
				properties_ = value;
			}
		}

		public override CheckState CheckState
		{
			get
			{
				return checkState_;
			}
			set
			{
				checkState_ = value;
			}
		}

		public override bool HasChildren()
		{
			return SubItemsCount > 0;
		}

		public override void AddChild(AbstractItemModel child)
		{
			children_.Add(child);
		}

		public override void RemoveChild(AbstractItemModel child)
		{
			throw new NotSupportedException();
		}

		public override TreePath GetPath()
		{
			return treePath_;
		}

		/// <summary>
		/// Goes down through the children whose ids are on the path, as far as it leads.
		/// </summary>
		public override AbstractItemModel ExpandPath(TreePath path)
		{
			List<int> ids = path.ToArray();
			AbstractItemModel item = this;
			bool found = true;
			while (found && item is TreeItem)
			{
				found = false;
				foreach (AbstractItemModel child in (item as TreeItem))
				{
					if (ids.Contains(child.ID))
					{
						item = child;
						found = true;
						break;
					}
				}
			}
			return item;
		}

		public override void Commit()
		{
		}

		public override bool CanFetchMore()
		{
			return children_.Count < SubItemsCount;
		}

		/// <summary>
		/// Builds all children anew from the node's child nodes.
		/// </summary>
		public override void FetchMore(out AbstractItemModel model)
		{
			model = null;
			if (!CanFetchMore())
				return;

			children_.Clear();
			OldModelWrapper.GetChildren(model_, node_, this, ref children_);
			childCount_ = children_.Count;
			if (children_.Count > 0)
				model = children_[0];
		}

		protected override IEnumerator<AbstractItemModel> GetCustomEnumerator()
		{
			AbstractItemModel model = null;
			FetchMore(out model);
			return children_.GetEnumerator();
		}
	}
}
