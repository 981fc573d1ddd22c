/*
 * A table row backed by the Firebird store, whose cells are read from the database only when first
 * needed. The public constructor inserts a new row and keeps its id; FromData wraps a row already
 * stored and takes its cell count from the parent's header. ItemAt, CanFetchMore and FetchMore
 * share the cell cache: a fetch happens only while fewer cells are cached than SubItemsCount, and
 * it replaces the cache with the full set. Check-state changes stay in memory until Commit writes
 * them.
 */
using System;
using System.Collections.Generic;

namespace Model.Data.Firebird
{
	public class Row : Model.Data.Row
	{
		#region Fields

		protected Firebird.RowsEnumerator enumerator_;
		protected Storage.Firebird.StorageModel model_;
		/// <summary>
		/// Id of the owning table, passed to storage for the insert and for check-state writes.
		/// </summary>
		protected int tableID_ = -1;
		/// <summary>
		/// Cached cell count; -1 means unknown, so SubItemsCount asks storage on its first read.
		/// </summary>
		int cellCount_ = -1;
		#endregion Fields

		#region Instance

		public Row(Storage.Firebird.StorageModel model, Model.Data.Table parent, int tableID)
			:
			base(parent)
		{
			model_ = model;
			tableID_ = tableID;

			// Formirating id for id database request
			id_ = Storage.Firebird.FirebirdCaseWrapper.AddRow(model_, tableID_);
		}

		protected Row(Storage.Firebird.StorageModel model, Model.Data.Table parent, int id, CheckState state, int tableID)
			:
			base(parent)
		{
			model_ = model;
			id_ = id;
			tableID_ = tableID;
			checkState_ = state;
			cellCount_ = parent.Header.SubItemsCount;
		}

		public static Row FromData(Storage.Firebird.StorageModel model, Model.Data.Table parent, int id, CheckState state, int tableID)
		{
			return new Row(model, parent, id, state, tableID);
		}

		#region AbstractItemModel Members

		/// <summary>
		/// Example: a new row starts at -1, so the first read queries the cell count for this row
		/// id and later reads reuse the cached number.
		/// </summary>
		public override int SubItemsCount
		{
			get
			{
				if(-1 == cellCount_)
				{
					cellCount_ = Storage.Firebird.FirebirdCaseWrapper.GetCellsCount(model_, ID);
				}
				return cellCount_;
			}
		}

		#endregion // AbstractItemModel Members

		#region Item<checked,unchecked,indeterminate> : public visible members

		public override Model.Data.Properties Properties
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}


		/// <summary>
		/// Marks the row dirty only when the value changes, but raises the check-changed event on
		/// every assignment.
		/// </summary>
		public override CheckState CheckState
		{
			get
			{
				return checkState_;
			}

			set
			{
				if (checkState_ != value)
				{
					isDirty_ = true;
				}
				checkState_ = value;
				OnRowCheckChanged(this);
			}
		}

		/// <summary>
		/// Writes the check state with the table id only when a change was recorded; otherwise
		/// storage is not called.
		/// </summary>
		public override void Commit()
		{
			if (isDirty_)
			{
				Storage.Firebird.FirebirdCaseWrapper.SetRowCheckState(model_, this, tableID_, checkState_);
			}
		}


		#endregion // Item<checked,unchecked,indeterminate> : public visible members

		#region IRow Members

		public override void AddCell(Model.Data.Cell cell)
		{
			cells_.Add(cell);
		}

		/// <summary>
		/// For an index in range, FetchMore loads all cells if the cache is short and returns at
		/// once when they are already cached. An index outside 0..SubItemsCount-1 skips loading,
		/// and the list indexer then throws ArgumentOutOfRangeException.
		/// </summary>
		public override Model.Data.Cell ItemAt(
			int index)
		{
			if ((index >= 0)
				&&
				(index < SubItemsCount))
			{
				AbstractItemModel localModel = null;
				FetchMore(out localModel);
			}

			return cells_[index];
		}


		#endregion // IRow Members

		#region AbstractModel Members

		/// <summary>
		/// True while the cache holds fewer cells than SubItemsCount: with 3 expected and 0 cached
		/// it is true, with 3 cached it is false.
		/// </summary>
		public override bool CanFetchMore()
		{
			bool localCanFetchMore = false;

			if (cells_.Count < SubItemsCount)
			{
				localCanFetchMore = true;
			}

			return localCanFetchMore;
		}

		public override void FetchMore(out AbstractItemModel model)
		{
			//------------------------------------------------------------------
			// Fetching more
			//------------------------------------------------------------------
			if (false == CanFetchMore())
			{
				model = null;
				return;
			}

			//------------------------------------------------------------------
			// Initialisation
			//------------------------------------------------------------------
			if (cells_.Count == SubItemsCount)
			{
				model = null;
			}

			// The cache is emptied before GetCells refills it, so a partial cache is replaced
			// rather than appended to.
			cells_.Clear();

			//------------------------------------------------------------------
			// Load children from Database
			//------------------------------------------------------------------
			Storage.Firebird.FirebirdCaseWrapper.GetCells(model_, this, ref cells_);

			//------------------------------------------------------------------
			// If started filling cahce, return first
			//------------------------------------------------------------------
			if (cells_.Count > 0)
			{
				// Hands back the first loaded cell as the fetched model, or null when storage
				// returned none.
				model = cells_[0];
			}
			else
			{
				//--------------------------------------------------------------
				// If not, then return null
				//--------------------------------------------------------------
				model = null;
			}
		}

		#endregion

		#region Item<checked, unchecked, indetermined> Members

		/// <summary>
		/// A row without cells gets the plain list enumerator; otherwise RowsEnumerator loads cells
		/// when enumeration reaches them.
		/// </summary>
		protected override IEnumerator<Model.Data.Cell> GetCustomEnumerator()
		{
			if (SubItemsCount == 0)
			{
				return cells_.GetEnumerator();
			}

			return new RowsEnumerator(model_, this, ref cells_);
		}

		#endregion // Item<checked, unchecked, indetermined> Members
		#endregion Instance
	}
}
