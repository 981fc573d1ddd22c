/*
 * Table shows one grid node from the old storage model as a table item whose rows come from the
 * node's GridValue. Rows are loaded lazily: ItemAt and TableEnumerator call FetchMore, and
 * FetchMore rebuilds the whole rows_ list. TableEnumerator keeps a reference to that same list
 * object, so a refill during enumeration is visible to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using Model.Data.Storage.Old;
using Model.Data.Storage.Factory;
using Model.Data;
using Model.Utils;
using Model.Algorithms;


using GALRALIX.DatabaseModel.Database;
using GALRALIX.DatabaseModel.Storage;
using GALRALIX.DatabaseModel.Collections;

using S = System;
using NodeModel = GALRALIX.DatabaseModel.Database.Node;

namespace Model.Data.Old
{
	public class Table : Model.Data.Table
	{		
		protected StorageModel model_;
		protected TableEnumerator enumerator_;
		protected NodeModel node_ = null;

		public Table(StorageModel model, NodeModel node, TreeItem parent, string title) : base(parent, default(Counters))
		{
			model_ = model;
			node_ = node;

			icon_ = node.NodeType;

			S.Random rand = new S.Random();
			// The id is a fresh random draw plus the title length, for example a draw of 1000 and
			// the title "Data" give 1004.
			id_ = rand.Next() + title.Length;

			treePath_ = new TreePath(id_, title);
			// Path name changes are sent to a handler that does nothing.
			treePath_.SetName += new TreePath.SetNameEventHandler(TreePath_SetName);
			treePath_.AddParent(parent.GetPath());
		}

		protected Table(StorageModel model,
						NodeModel node,
						TreeItem parent,
						Header header,
						string title,
						IconType icon,
						DataType type,
						Counters counters,
						CheckState state)
			: base(parent, counters)
		{
			model_ = model;
			node_ = node;
			icon_ = icon;
			header_ = header;
			checkState_ = state;

			S.Random rand = new S.Random();
			id_ = rand.Next() + title.Length;

			treePath_ = new TreePath(id_, title);
			treePath_.SetName +=new Model.Data.TreePath.SetNameEventHandler(TreePath_SetName);
			treePath_.AddParent(parent.GetPath());
		}

		public static Table FromData(StorageModel model,
												NodeModel node,
												TreeItem parent,
												Header header,
												string title,
												IconType icon,
												DataType type,
												Counters counters,
												CheckState state)
		{
			return new Table(model, node, parent, header, title, icon, type, counters, state);
		}

		public override Model.Data.Header Header
		{
			get
			{
				if (header_ == null)
				{
					// Built from node_ on first read and cached after that.
					header_ = new Header(node_);		
				}
				
				return header_;
			}
			set
			{
				header_ = value;
			}
		}

		public override int SubItemsCount
		{
			get
			{
				// The row count comes from the node's GridValue, not from the rows already loaded,
				// and the cast fails for a node whose entity is not a GridValue.
				return ((GridValue)node_.DataEntity).Rows.Count;
			}
		}

		public override int TableID
		{
			get
			{
				return tableID_;
			}
		}

		public override Hashes Hashes
		{
			get
			{
				// Reading always gives null, even after a value has been stored through the
				// setter.
				return null;
			}
			set
			{
				hashes_ = value;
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

		public NodeModel Node
		{
			get
			{
				return node_;
			}
		}


		public override Model.Data.Row ItemAt(int index)
		{
			// A valid index triggers a fetch before the lookup, while an index out of range goes
			// straight to the list, which throws ArgumentOutOfRangeException.
			if (index >= 0 && index < SubItemsCount)
			{
				AbstractItemModel model = null;
				this.FetchMore(out model);
			}

			return rows_[index];
		}

		public override void Commit()
		{
		}

		public override void AddChild(AbstractItemModel child)
		{
			if (!(child is Model.Data.Row))
			{
				throw new ArgumentException("Invalid type! Argument must be Model.Data.Row type.");
			}
			rows_.Add(child as Model.Data.Row);			
		}

		public override bool HasChildren()
		{
			return SubItemsCount > 0;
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

		public override bool CanFetchMore()
		{
			return rows_.Count < SubItemsCount;
		}

		public override void FetchMore(out AbstractItemModel model)
		{
			if (!CanFetchMore())
			{
				model = null;
				return;
			}

			// This repeats the CanFetchMore test.
			if (rows_.Count >= SubItemsCount)
			{
				model = null;
				return;
			}
			
			// The list is cleared and filled again from scratch rather than extended. For example,
			// with 1 row loaded out of 3, it ends up holding all 3 rows.
			rows_.Clear();

			// Only grid value and grid attribute nodes produce rows, so any other node type leaves
			// rows_ empty and model null.
			switch (node_.NodeType)
			{				
				case IconType.ICONTYPE_GRIDVALUE:
				case IconType.ICONTYPE_GRIDATTRIBUTE:
				{
					GridValue gridValue = (GridValue)node_.DataEntity;
					RowsCollection rowsCollection = gridValue.Rows;
					
					foreach(GALRALIX.DatabaseModel.Database.Row row in rowsCollection)
					{
						Model.Data.Row item = Row.FromData(row,
															row.Settings.CheckState);
						rows_.Add(item);
					}
					break;
				}
			}

			if (rows_.Count > 0)
			{
				// The first row is handed back as the fetched model.
				model = rows_[0];
			}
			else
			{
				model = null;
			}
		}

		protected override IEnumerator<AbstractItemModel> GetCustomEnumerator()
		{
			// rows_ is passed by reference, so the enumerator works on the table's own list.
			return new TableEnumerator(this, ref rows_);
		}

		private void TreePath_SetName(string name)
		{

		}
	}

	/// <summary>
	/// This walks a table's rows and loads them on demand.
	/// </summary>
	public class TableEnumerator : IEnumerator<AbstractItemModel>
	{
		List<Model.Data.Row> list_;
		Table item_;
		/// <summary>
		/// Starts before the first element, as IEnumerator requires.
		/// </summary>
		int currentPosition_ = -1;

		public TableEnumerator(Table item, ref List<Model.Data.Row> children)
		{
			item_ = item;
			list_ = children;

		}

		#region IEnumerator<AbstractItemModel> Members

		public AbstractItemModel Current
		{
			get
			{
				return list_[currentPosition_];
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			
		}

		

		#endregion

		#region IEnumerator Members

		object System.Collections.IEnumerator.Current
		{
			get
			{
				return this.Current;
			}
		}

		public bool MoveNext()
		{
			bool result = false;

			++currentPosition_;
			// Whether another item exists depends on SubItemsCount, not on how many rows are
			// loaded.
			if (currentPosition_ < item_.SubItemsCount)
			{
				result = true;
			}

			// When the position reaches the end of the loaded rows, FetchMore refills the shared
			// list. For example, with 3 rows in the grid and none loaded, the first MoveNext moves
			// to 0, returns true and loads all 3 rows.
			if (currentPosition_ >= list_.Count)
			{
				if (item_.CanFetchMore())
				{
					AbstractItemModel model = null;
					item_.FetchMore(out model);
				}
			}

			return result;
		}

		public void Reset()
		{
			currentPosition_ = -1;
		}


		#endregion
	}
}
