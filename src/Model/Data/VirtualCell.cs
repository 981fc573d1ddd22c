/*
 * Wraps an existing Cell under a given data type. Check state, icon, properties, fetching,
 * comparison, equality and hashing all pass straight to the wrapped cell, setters included, so a
 * change made through the wrapper changes the original.
 */
using System;

namespace Model.Data
{
	/// <summary>
	/// executable Value type 
	/// </summary>
	public class VirtualCell : Cell
	{
		#region Members
		protected Cell originalCell_ = null;
		#endregion

		#region Init


		/// <summary>
		/// The base constructor gets null as its first argument; only the data type comes from the
		/// caller.
		/// </summary>
		public VirtualCell(Cell originalCell, DataType type)
			: base(null, type)
		{
			this.originalCell_ = originalCell;
		}


		#endregion
		#region Properties
		public override CheckState CheckState
		{
			get
			{
				return originalCell_.CheckState;
			}
			set
			{
				originalCell_.CheckState = value;
			}
		}
		#endregion
		#region Tree Model
		public override bool CanFetchMore()
		{
			return originalCell_.CanFetchMore();
		}

		public override void FetchMore(out AbstractItemModel model)
		{
			originalCell_.FetchMore(out model);
		}

		public override int CompareTo(object obj)
		{
			return originalCell_.CompareTo(obj);
		}

		public override bool Equals(object obj)
		{
			// Equality and hash come from the wrapped cell, so a wrapper and its original always
			// produce the same hash.
			return originalCell_.Equals(obj);
		}
		public override int GetHashCode()
		{
			return originalCell_.GetHashCode();
		}
		#endregion

		public override Properties Properties
		{
			get
			{
				return originalCell_.Properties;
			}
			set
			{
				originalCell_.Properties = value;
			}
		}

		public override IconType Icon
		{
			get { return this.originalCell_.Icon; }
			set { this.originalCell_.Icon = value; }
		}
	}
}
