/*
 * Defines the abstract item model: a base that carries parent, ID, type and mode flags, and from
 * it the kinds for tree nodes, tables, rows, cells, columns and headers. Each item keeps the
 * parent it was built with, so a tree is walked upward through Parent, and TreeItem uses this to
 * pass its dirty flag to its ancestors. Cells hold their value as a raw byte array and convert it
 * on demand, after checking DataType, into text, numbers, dates, images or streams. Subclasses
 * supply children, rows, cells and columns through their enumerators and ItemAt, and supply
 * loading through CanFetchMore and FetchMore.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using Model.Utils;

namespace Model.Data
{
	#region AbstractItemModel
	/// <summary>
	/// Base of every model item. Meaning and ModelType are set once by the constructor, while ID,
	/// icon, check state and DataType sit in protected fields that subclasses may change.
	/// </summary>
	public abstract class AbstractItemModel
	{
		#region Properties

		public AbstractItemModel Parent
		{
			get { return this.parent_; }
		}

		public int ID
		{
			get { return id_; }
		}

		public ModelType ModelType
		{
			get { return modelType_; }
		}

		/// <summary>
		/// Virtual so a subclass can report a type other than the one given to the constructor. All
		/// of Cell's conversions and comparisons read this property, not the field.
		/// </summary>
		public virtual DataType DataType
		{
			get { return dataType_; }
		}

		public Meaning Meaning
		{
			get { return meaning_; }
		}

		public bool IsIncrementalMode
		{
			get { return incrementalMode_; }
		}

		/// <summary>
		/// In read only mode you cannot change content and settings.
		/// </summary>
		public bool ReadOnlyMode
		{
			get { return readonlyMode_; }
			set { readonlyMode_ = value; }
		}
		#endregion

		#region Abstract Methods
		public abstract int SubItemsCount
		{
			get;
		}

		public abstract IconType Icon
		{
			get;
			set;
		}

		public abstract Properties Properties
		{
			get;
			set;
		}

		public abstract CheckState CheckState
		{
			get;
			set;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Only stores the flag for IsIncrementalMode to read back; Cell's constructor turns it
		/// off.
		/// </summary>
		public void SetIncrementalMode(bool enabled)
		{
			this.incrementalMode_ = enabled;
		}
		#endregion Methods

		#region Abstract Methods
		/// <summary>
		/// Leaf kinds here return false from CanFetchMore. Cell's FetchMore then throws, while
		/// Column's hands back null.
		/// </summary>
		public abstract bool CanFetchMore();
		public abstract void FetchMore(out AbstractItemModel model);
		#endregion Abstract Methods

		#region Fields
		protected AbstractItemModel parent_ = null;
		protected bool canFetchMore_ = true;
		private readonly ModelType modelType_ = ModelType.Undefined;
		protected CheckState checkState_ = CheckState.Indeterminate;
		/// <summary>
		/// Stays -1 until a subclass assigns it. Row ordering and Bookmark equality both compare
		/// this value.
		/// </summary>
		protected int id_ = -1;
		protected IconType icon_ = IconType.Undefined;
		private bool readonlyMode_ = false;
		private readonly Meaning meaning_ = Meaning.Undefined;
		protected bool incrementalMode_ = false;
		protected DataType dataType_ = DataType.Undefined;
		protected Properties properties_;
		#endregion

		#region Constructors
		public AbstractItemModel(AbstractItemModel parent, Meaning meaning, ModelType modelType, DataType dataType)
		{
			parent_ = parent;
			dataType_ = dataType;
			modelType_ = modelType;
			meaning_ = meaning;
		}
		#endregion Constructors

	}
	#endregion AbstractItemModel

	#region Cell
	/// <summary>
	/// A leaf value stored as raw bytes in data_. DataType decides how the bytes are read, and
	/// asking for a conversion that does not match the type throws InvalidCastException.
	/// </summary>
	public abstract class Cell : AbstractItemModel, IComparable, IDisposable
	{
		#region Fields
		protected byte[] data_ = null;
		#endregion

		#region Constructors
		public Cell(AbstractItemModel parent, DataType type)
			: base(parent, Meaning.Undefined, ModelType.Cell, type)
		{
			SetIncrementalMode(false);
		}

		/// <summary>
		/// The finalizer and Dispose both just drop the byte array. Dispose also suppresses
		/// finalization, so a disposed cell is not finalized again.
		/// </summary>
		~Cell()
		{
			Dispose();
		}
		#endregion Constructors
		/// <summary>
		/// Cells are leaves, so asking for a child count throws instead of returning zero as Column
		/// does.
		/// </summary>
		public override int SubItemsCount
		{
			get { throw new NotSupportedException("Cell does not have any children."); }
		}

		public override bool CanFetchMore()
		{
			return false;
		}

		public override void FetchMore(out AbstractItemModel model)
		{
			model = null;
			throw new NotSupportedException();
		}
	
		/// <summary>
		/// Returns data in string format
		/// </summary>
		/// <returns>string</returns>
		public override string ToString()
		{
			// A null buffer prints as empty whatever the type. Otherwise the branches below pick a
			// conversion by DataType; Image and any unlisted type give a fixed label instead of
			// the bytes.
			if (data_ == null)
				return string.Empty;

			if (DataType == DataType.Text || DataType == DataType.MailText)
				return (Utils.ModelUtils.ConvertToUnicode(data_));
			else
				if (DataType == DataType.RtfText)
				return (Foundation.RtfConverter.GetTextFromRTF(Utils.ModelUtils.ConvertToUnicode(data_)));
			else
				if (DataType == DataType.Integer)
				return (Convert.ToString(ToInt32()));
			else
				if (DataType == DataType.Integer64)
				return (Convert.ToString(ToInt64()));
			else
				if (DataType == DataType.Double)
				return (Convert.ToString(ToDouble()));
			else
				if (DataType == DataType.DateTime)
				return (ToDateTime().ToString());
			else
				if (DataType == DataType.Image)
				return ("Image");
			else
				return ("Binary data");
		}

		/// <summary>
		/// Returns data in string format
		/// </summary>
		/// <returns>string</returns>
		public string ToStringRTF()
		{
			// A null buffer returns empty before the type is checked. Any other type that has data
			// throws InvalidCastException, because only RtfText holds raw RTF.
			if (data_ == null)
				return string.Empty;

			if (DataType == DataType.RtfText)
				return (Foundation.RtfConverter.FixRTFText(Utils.ModelUtils.ConvertToUnicode(data_)));
			else
				throw new InvalidCastException();
		}

		public System.IO.Stream ToStream()
		{
			// Wraps the live buffer with no type check. MemoryStream throws if data_ is null.
			return (new System.IO.MemoryStream(data_));
		}

		public byte[] ToArray()
		{
			// Returns the internal array itself, not a copy, so a caller that changes it changes
			// the cell.
			return (data_);
		}

		public System.Drawing.Image ToImage()
		{
			if (data_ != null)
				if (DataType == DataType.Image)
				{
					// The image is copied into a bitmap of its own, since an image read straight
					// from the stream needs the stream for as long as it is used.
					using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data_))
					{
						return (Foundation.Drawing.ImageFromStream(ms));
					}
				}
			throw new InvalidCastException();
		}

		/// <summary>
		/// Reads the first four bytes in the machine's byte order with BitConverter. Null data or a
		/// type other than Integer throws InvalidCastException.
		/// </summary>
		public int ToInt32()
		{
			if (data_ != null)
				if (DataType == DataType.Integer)
					return (BitConverter.ToInt32(data_, 0));
			throw new InvalidCastException();
		}

		/// <summary>
		/// Same as ToInt32 but reads eight bytes and requires Integer64.
		/// </summary>
		public Int64 ToInt64()
		{
			if (data_ != null)
				if (DataType == DataType.Integer64)
					return (BitConverter.ToInt64(data_, 0));
			throw new InvalidCastException();
		}

		/// <summary>
		/// Reads eight bytes as a double and requires Double.
		/// </summary>
		public double ToDouble()
		{
			if (data_ != null)
				if (DataType == DataType.Double)
					return (BitConverter.ToDouble(data_, 0));
			throw new InvalidCastException();
		}

		public DateTimeDS ToDateTime()
		{
			// A null buffer is not an error here. It yields a DateTimeDS around a container marked
			// isNull = 1, so CompareTo and callers get a value instead of an exception.
			if (data_ == null)
			{
				DateTimeContainer empty = new DateTimeContainer();
				empty.isNull = 1;
				return (new DateTimeDS(empty));
			}

			if (DataType == DataType.DateTime)
			{
				// The bytes are copied into unmanaged memory so Marshal.PtrToStructure can lay
				// them out as a DateTimeContainer. The block is freed right after the structure is
				// read.
				IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(data_.GetLength(0));
				System.Runtime.InteropServices.Marshal.Copy(data_, 0, ptr, data_.GetLength(0));
				DateTimeContainer container =
					(DateTimeContainer)System.Runtime.InteropServices.Marshal.
					PtrToStructure(ptr, typeof(DateTimeContainer));
				System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

				return (new DateTimeDS(container));
			}

			throw new InvalidCastException();
		}

		/// <summary>
		/// Stores the string as UTF-16 little-endian bytes plus two zero bytes as a terminator,
		/// which ConvertToUnicode strips on the way back. Example: "ab" gives 4 bytes, data_ gets
		/// 6, and reading drops the last 2 to return "ab". DataType is left unchanged.
		/// </summary>
		public virtual void SetData(string data)
		{
			UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
			byte[] byteArray = unicodeEncoding.GetBytes(data);
			data_ = new byte[byteArray.GetLength(0) + 2];
			Buffer.BlockCopy(byteArray, 0, data_, 0, byteArray.GetLength(0));
		}

		/// <summary>
		/// Cells of the same text, date or numeric type compare by value; for example, Integer 5
		/// against 7 gives -1. Cells of different types order by the numeric value of their
		/// DataType. Cells of the same unlisted type, such as Image, leave the switch and get 0, so
		/// they count as equal.
		/// </summary>
		public virtual int CompareTo(object obj)
		{
			Cell c = obj as Cell;

			if (c.DataType == DataType)
				switch (DataType)
				{
					case DataType.Text:
					case DataType.RtfText:
					case DataType.MailText:
						return (ToString().CompareTo(c.ToString()));

					case DataType.DateTime:
						return (ToDateTime().CompareTo(c.ToDateTime()));

					case DataType.Integer:
						return (ToInt32().CompareTo(c.ToInt32()));

					case DataType.Integer64:
						return (ToInt64().CompareTo(c.ToInt64()));

					case DataType.Double:
						return (ToDouble().CompareTo(c.ToDouble()));
				}

			return ((int)DataType - (int)c.DataType);
		}

		public void Dispose()
		{
			data_ = null;
			GC.SuppressFinalize(this);
		}
	}
	#endregion Cell

	#region TreeItem
	/// <summary>
	/// A node that can hold children. Subclasses supply child storage, paths, commit and
	/// enumeration, and a foreach over a TreeItem variable goes through GetCustomEnumerator.
	/// </summary>
	public abstract class TreeItem : AbstractItemModel, IEnumerable<AbstractItemModel>
	{
		#region Abstract Methods
		public abstract InternalInfo InternalInfo 
		{
			get;set;
		}
		public abstract Hashes Hashes
		{
			get;
			set;
		}

		public abstract bool HasChildren();
		public abstract void AddChild(AbstractItemModel child);
		public abstract void RemoveChild(AbstractItemModel child);
		public abstract TreePath GetPath();
		public abstract AbstractItemModel ExpandPath(TreePath path);
		public abstract void Commit();
		protected abstract IEnumerator<AbstractItemModel> GetCustomEnumerator();
		#endregion

		#region Events
		public event CheckChangedDelegate NodeCheckChanged;
		#endregion

		#region Properties
		public bool IsDirty
		{
			get { return isDirty_; }
			// Setting true also marks each TreeItem ancestor dirty, stopping at the first parent
			// that is not a TreeItem. Setting false clears only this node. Example: with root >
			// folder > table, setting table.IsDirty = true dirties folder and then root, and
			// clearing table afterwards leaves both of them dirty.
			set
			{
				isDirty_ = value;

				if (isDirty_
					&& Parent != null && Parent is TreeItem)
					(Parent as TreeItem).IsDirty = true;
			}
		}

		public Model.Data.Counters Counters
		{
			// Returns the reference passed to the constructor, not a copy.
			get { return counters_; }
		}

		#endregion

		#region Methods
		public override string ToString()
		{
			// Printing a node builds its path through the subclass's GetPath and uses that path's
			// FullBaseName.
			return (GetPath().FullBaseName);
		}

		private void OnNodeCheckChanged()
		{
			if (NodeCheckChanged != null)
				NodeCheckChanged(this);
		}
		#endregion Methods

		#region Fields
		protected System.Collections.Generic.List<AbstractItemModel> children_ = new System.Collections.Generic.List<AbstractItemModel>();
		protected TreePath treePath_ = null;
		protected Hashes hashes_ = Hashes.Empty;
		protected bool isDirty_ = false;
		protected Counters counters_ = null;
		#endregion

		#region Constructors
		public TreeItem(AbstractItemModel parent, Meaning meaning, ModelType modelType, DataType dataType, Counters counters)
			: base(parent, meaning, modelType, dataType)
		{
			counters_ = counters;
		}
		#endregion Constructors

		#region Delegates
		public delegate void CheckChangedDelegate(TreeItem node);
		#endregion Delegates

		#region IEnumerable<AbstractItemModel> Members

		/// <summary>
		/// Both enumerator forms defer to the subclass's GetCustomEnumerator.
		/// </summary>
		public IEnumerator<AbstractItemModel> GetEnumerator()
		{
			return (GetCustomEnumerator());
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return (GetCustomEnumerator());
		}
		#endregion
	}
	#endregion TreeItem

	#region Table

	/// <summary>
	/// A grid node whose constructor fixes Meaning.Grid, ModelType.SimpleGrid and DataType.Grid.
	/// Its rows are kept in rows_.
	/// </summary>
	public abstract class Table : TreeItem, IEnumerable<Row>
	{
		#region Properties
		public abstract Header Header
		{
			get;set;
		}
		public abstract int TableID
		{
			get;
		}
		protected Header header_ = null;
		protected int tableID_;
		#endregion

		#region Methods
		public abstract Row ItemAt(int index);
		#endregion Methods

		#region Fields
		protected System.Collections.Generic.List<Row> rows_ = new System.Collections.Generic.List<Row>();
		#endregion

		#region Constructors
		public Table(TreeItem parent, Counters counters)
			: base(parent, Meaning.Grid, ModelType.SimpleGrid, DataType.Grid, counters)
		{
		}

		/// <summary>
		/// These explicit implementations reach rows_ only through an IEnumerable&lt;Row&gt; or
		/// IEnumerable reference. A plain foreach over a Table variable binds to the public
		/// GetEnumerator inherited from TreeItem, which uses GetCustomEnumerator instead.
		/// </summary>
		IEnumerator<Row> IEnumerable<Row>.GetEnumerator()
		{
			return ((IEnumerator<Row>)rows_.GetEnumerator());
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerator)rows_.GetEnumerator());
		}

		#endregion Constructors
	}
	#endregion Table

	#region Row
	/// <summary>
	/// A table row: its cells, loaded by the subclass, and a check state that raises
	/// RowCheckChanged.
	/// </summary>
	public abstract class Row : AbstractItemModel, IEnumerable<Cell>, IComparable
	{
		#region Abstract methods
		public abstract void AddCell(Cell cell);
		public abstract Cell ItemAt(int index);
		public abstract void Commit();
		protected abstract IEnumerator<Cell> GetCustomEnumerator();
		#endregion

		#region Events
		public delegate void RowCheckChangedDelegate(Row row);
		public event RowCheckChangedDelegate RowCheckChanged;
		#endregion

		#region Fields
		protected List<Cell> cells_ = new List<Cell>();
		protected bool isDirty_ = false;
		#endregion

		#region Constructors
		/// <summary>
		/// A row's parent must be a Table, and like Header it reports ModelType.Row.
		/// </summary>
		public Row(Table parent)
			: base(parent, Meaning.Undefined, ModelType.Row, DataType.Undefined)
		{
		}
		#endregion Constructors

		public override IconType Icon
		{
			get { return icon_; }
			set { icon_ = value; }
		}

		/// <summary>
		/// Raises RowCheckChanged for the row given, and only when a handler is attached.
		/// </summary>
		protected void OnRowCheckChanged(Row row)
		{
			if (RowCheckChanged != null)
				RowCheckChanged(row);
		}

		#region IComparable Members
		/// <summary>
		/// Rows order by their ID, the order in which they were stored.
		/// </summary>
		public virtual int CompareTo(object obj)
		{
			return (ID.CompareTo((obj as Row).ID));
		}
		#endregion

		#region IEnumerable<Cell> Members
		IEnumerator<Cell> IEnumerable<Cell>.GetEnumerator()
		{
			return (GetCustomEnumerator());
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (GetCustomEnumerator());
		}
		#endregion
	}
	#endregion Row

	#region Column & Header

	#region Column
	/// <summary>
	/// A table column: its header cell and column type. A column has no children.
	/// </summary>
	public abstract class Column : AbstractItemModel
	{
		#region Abstract methods
		public abstract PropertyCell Cell
		{
			get;
		}

		public abstract ColumnType ColumnType
		{
			get;
		}
		#endregion

		#region Fields
		protected ColumnType columnType_;
		#endregion

		#region Constructors
		/// <summary>
		/// Columns have no parent and report ModelType.Cell. The data type says what the column
		/// holds, and columnType_ keeps the column type for subclasses' ColumnType.
		/// </summary>
		public Column(DataType dataType, ColumnType columnType)
			: base(null, Meaning.Undefined, ModelType.Cell, dataType)
		{
			columnType_ = columnType;
		}
		#endregion Constructors

		public override int SubItemsCount
		{
			get { return 0; }
		}

		public override bool CanFetchMore()
		{
			return false;
		}

		/// <summary>
		/// Unlike Cell, fetching from a column does not throw; it only yields null.
		/// </summary>
		public override void FetchMore(out AbstractItemModel model)
		{
			model = null;
		}
	}
	#endregion Column

	#region Header
	/// <summary>
	/// The column list of a table. Its CompareTo throws NotSupportedException, so sorting headers
	/// fails.
	/// </summary>
	public abstract class Header : AbstractItemModel, IEnumerable<Column>, IComparable
	{
		#region Abstract methods
		public abstract void AddColumn(Column column);
		public abstract Column ItemAt(int index);
		protected abstract IEnumerator<Column> GetCustomEnumerator();
		#endregion

		#region Fields
		protected List<Column> columns_ = new List<Column>();
		#endregion

		#region Constructors
		public Header(AbstractItemModel parent)
			: base(parent, Meaning.Undefined, ModelType.Row, DataType.Undefined)
		{
		}

		#endregion Constructors

		#region IComparable Members
		public int CompareTo(object obj)
		{
			throw new NotSupportedException();
		}
		#endregion

		#region IEnumerable<Column> Members
		IEnumerator<Column> IEnumerable<Column>.GetEnumerator()
		{
			return (GetCustomEnumerator());
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (GetCustomEnumerator());
		}
		#endregion
	}
	#endregion Header
	#endregion Column & Header
		
}
