/*
 * Wraps a database node whose DataEntity is a Value as a leaf binary item in the tree. FromData
 * builds it from node data that has already been read, and its path hangs under the parent's path.
 * Content is read through a new ValueStream on each ToStream call; IsEmpty opens one such stream
 * and disposes it. Icon, check state and properties change only in memory, since Commit writes
 * nothing, and hashes and internal info are always absent.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Model.Data.Storage.Old;

using NodeModel = GALRALIX.DatabaseModel.Database.Node;
using Value = GALRALIX.DatabaseModel.Database.Value;

namespace Model.Data.Old
{
	/// <summary>
	/// Binary backed by a database Node holding a Value; its stream reads the value's content from
	/// the storage the value names.
	/// </summary>
	public class Binary : Model.Data.Binary
	{
		protected StorageModel model_;
		protected NodeModel node_ = null;

		protected Binary(StorageModel model,
						 NodeModel node,
						 TreeItem parent,
						 string title,
						 IconType icon,
						 DataType type,
						 Counters counters,
						 CheckState state)
			: base(parent, counters)
		{
			model_ = model;
			node_ = node;
			// The ID comes from the node, and the parent's path is read below, so neither node nor
			// parent may be null.
			id_ = node.id;
			icon_ = icon;
			dataType_ = type;
			checkState_ = state;

			treePath_ = new TreePath(id_, title);
			treePath_.AddParent(parent.GetPath());
		}

		public static Binary FromData(StorageModel model,
									  NodeModel node,
									  TreeItem parent,
									  string title,
									  IconType icon,
									  DataType type,
									  Counters counters,
									  CheckState state)
		{
			return new Binary(model, node, parent, title, icon, type, counters, state);
		}

		public NodeModel Node
		{
			get
			{
				return node_;
			}
		}

		/// <summary>
		/// Each call opens the value's stream anew; the caller closes it.
		/// </summary>
		public override Stream ToStream()
		{
			// If DataEntity is a non-null object of another type, the cast throws
			// InvalidCastException.
			return new ValueStream((Value)node_.DataEntity);
		}

		public override bool IsEmpty()
		{
			using (Stream stream = ToStream())
			{
				// The using block disposes the stream even when reading Length throws.
				return stream.Length == 0;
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
				if (properties_ == null)
				{
					// Built once from the node and cached; setting null through the setter makes
					// the next read build it again.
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
				// The new state is neither marked dirty nor stored, since Commit does nothing.
				checkState_ = value;
			}
		}

		public override bool HasChildren()
		{
			return false;
		}

		public override void AddChild(AbstractItemModel child)
		{
			throw new NotSupportedException();
		}

		public override void RemoveChild(AbstractItemModel child)
		{
			throw new NotSupportedException();
		}

		public override TreePath GetPath()
		{
			return treePath_;
		}

		public override AbstractItemModel ExpandPath(TreePath path)
		{
			throw new NotSupportedException();
		}

		public override void Commit()
		{
		}

		public override bool CanFetchMore()
		{
			return false;
		}

		public override void FetchMore(out AbstractItemModel model)
		{
			model = null;
		}

		protected override IEnumerator<AbstractItemModel> GetCustomEnumerator()
		{
			return children_.GetEnumerator();
		}
	}
}
