using System;
using FirebirdSql.Data.FirebirdClient;
using Model.Data.Storage.Firebird;

namespace Model.Data.Firebird
{
	/// <summary>
	/// Single table columns wrapper that encapsulate access to table structure in Firebird database implementation
	/// </summary>
	public class Column : Model.Data.Column
	{
		protected PropertyCell cell_;
		protected int tableID_;
		protected StorageModel model_;

		#region Constructors
		
		/// <summary>
		/// This constructor inserts a new column row into the database and takes its ID. Use
		/// FromData to wrap a column that already exists without inserting it.
		/// </summary>
		public Column(StorageModel model, int tableID, PropertyCell cell, ColumnType type) : base(cell.DataType, type)
		{
			model_ = model;
			cell_ = cell;
			tableID_ = tableID;
			// The header cell must already be stored so that its ID can be referenced by the
			// column row.
			id_ = FirebirdCaseWrapper.AddColumn(model, tableID_, cell_.ID, type);
		}
		
		protected Column(StorageModel model, int tableID, int columnID, PropertyCell cell, ColumnType type) : base(cell.DataType, type)
		{
			model_ = model;
			cell_ = cell;
			tableID_ = tableID;
			id_ = columnID;
		}
		
		/// <summary>
		/// Factory method that restores Column object by specified existent column metadata.
		/// </summary>
		/// <param name="model">Data model</param>
		/// <param name="tableID">ID of table to which column belongs</param>
		/// <param name="columnID">Column metadata to be restored.</param>
		/// <param name="cell">Header cell to be shown in table</param>
		/// <param name="type">Specifies column type - default, system, hidden</param>
		/// <returns>Column object with specified column metadata</returns>
		public static Column FromData(StorageModel model, int tableID, int columnID, PropertyCell cell, ColumnType type)
		{
			return new Column(model, tableID, columnID, cell, type);
		}
		
		#endregion
		
		public override Model.Data.PropertyCell Cell
		{
			get { return cell_; }
		}
		
		public override ColumnType ColumnType
		{
			get { return columnType_; }
		}
		
		#region TreeItem line dummy implementation for Column

        /// <summary>
        /// A column is not a real tree node, so these tree-item members always throw
        /// NotSupportedException.
        /// </summary>
        public override Model.Data.IconType Icon
		{
			get{ throw new NotSupportedException(); }
			set{ throw new NotSupportedException(); }
		}
		
		public override Model.Data.Properties Properties
		{
			get{ throw new NotSupportedException(); }
			set{ throw new NotSupportedException(); }
		}
		
		public override Model.Data.CheckState CheckState
		{
			get{ throw new NotSupportedException(); }
			set{ throw new NotSupportedException(); }
		}
		
		#endregion
	}
}
