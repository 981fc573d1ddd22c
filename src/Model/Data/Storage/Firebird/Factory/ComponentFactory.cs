/*
 * Builds the Firebird implementations of tree nodes, tables, binaries, rows, cells, columns,
 * bookmarks and attachments. Each new object gets the StorageModel last passed to SetModel, so
 * SetModel must come before any create call. Tree nodes, tables and binaries are added to their
 * parent here. Rows, cells, columns, bookmarks and attachments are only returned. Binary streams
 * are opened as chunked database streams, and write streams report their closing to the binary.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Model.Data;
using Model.Data.Firebird;
using Model.Data.Storage.Factory;
using Model.Data.Storage.Firebird;
using Model.Data.Utils;
using Model.Data.Firebird.Utils;

namespace Model.Data.Storage.Firebird.Factory
{
	/// <summary>
	/// Description of FirebirdComponentsFactory.
	/// </summary>
	public class ComponentFactory : IComponentFactory
	{
		private Model.Data.Firebird.Utils.ModelUtils utils_;
		private StorageModel model_;
	

		#region IComponentFactory implementation
		
		/// <summary>
		/// Table and Binary meanings get their own classes, and any other meaning gets a generic
		/// node with DataType.NULL. In every case the node is added to the parent, so a null parent
		/// throws.
		/// </summary>
		public override TreeItem CreateTreeNode(TreeItem parent, string title, Meaning meaning)
		{
			TreeItem item = null;
			switch (meaning)
			{
			case Meaning.Table:
				item = new Model.Data.Firebird.Table(model_, parent, title);
				break;
				
			case Meaning.Binary:
				item = new Model.Data.Firebird.Binary(model_, parent, title);
				break;
				
			default:
				item = new Model.Data.Firebird.TreeItem(model_, parent, title, meaning, DataType.NULL);
				break;
			}
			
			parent.AddChild(item);
			return item;
		}
		
		/// <summary>
		/// The row is bound to the table through its TableID.
		/// </summary>
		public override Row CreateRow(Table table)
		{
			return new Model.Data.Firebird.Row(model_, table, table.TableID);
		}
		
		/// <summary>
		/// Each cell overload keys the cell by the column ID and the row ID and differs only in its
		/// payload.
		/// </summary>
		public override Cell CreateCell(Row row, Column column, DataType type, string text)
		{
			return new Model.Data.Firebird.Cell(model_, row, column.ID, row.ID, type, text);
		}
		
		public override Cell CreateCell(Row row, Column column, DataType type, byte[] data)
		{
			return new Model.Data.Firebird.Cell(model_, row, column.ID, row.ID, type, data);
		}
		
		public override Cell CreateCell(Row row, Column column, DateTimeContainer dataTime)
		{
			return new Model.Data.Firebird.Cell(model_, row, column.ID, row.ID, dataTime);
		}
		
		public override Cell CreateCell(Row row, Column column, int value)
		{
			// BitConverter gives 4 bytes in machine byte order. For example, 1 on a little-endian
			// machine is 01 00 00 00, tagged Int.
			return new Model.Data.Firebird.Cell(model_, row, column.ID, row.ID, DataType.Int, BitConverter.GetBytes(value));
		}
		
		public override Cell CreateCell(Row row, Column column, long value)
		{
			// The same as the int overload, but 8 bytes tagged Int64.
			return new Model.Data.Firebird.Cell(model_, row, column.ID, row.ID, DataType.Int64, BitConverter.GetBytes(value));
		}
		
		public override Cell CreateCell(Row row, Column column, Cell originalCell)
		{
			return new Model.Data.Firebird.Cell(model_, row, column.ID, row.ID, originalCell);
		}
		
		public override PropertyCell CreatePropertyCell(string text)
		{
			return new Model.Data.Firebird.PropertyCell(model_, text);
		}
		
		public override Column CreateColumn(Table table, PropertyCell headerCell, ColumnType type)
		{
            // The column constructor stores the column through AddColumn immediately. A header
            // cell that is not the Firebird type becomes null, and the base constructor call then
            // throws on cell.DataType.
            return new Model.Data.Firebird.Column(model_, table.TableID, headerCell as Model.Data.Firebird.PropertyCell, type);
		}
		
		public override Table CreateTable(TreeItem parent, string title)
		{
			Table table = new Model.Data.Firebird.Table(model_, parent, title);
			parent.AddChild(table);
			return table;
		}
		
		public override Binary CreateBinary(TreeItem parent, string title)
		{
			Binary binary = new Model.Data.Firebird.Binary(model_, parent, title);
			parent.AddChild(binary);
			return binary;
		}
		
		/// <summary>
		/// Read streams use the caller's cache size, which BinaryStream caps at 128 chunks. For
		/// example, 500 becomes 128, and 0 turns caching off. Write and append streams ignore
		/// cashSize.
		/// </summary>
		public override Stream CreateBinaryStream(Binary binary, Binary.AccessMode mode, uint cashSize)
		{
			// Append is rejected when the binary already has content.
			if ((mode == Binary.AccessMode.Append) && !(binary as Model.Data.Firebird.Binary).IsEmpty())
				throw new NotImplementedException("Error! Can't append data to existed binary!");
			
			if (mode == Binary.AccessMode.Read)
			{
				return new Model.Data.Firebird.BinaryStream(model_, (binary as Model.Data.Firebird.Binary).BinaryID, mode, cashSize);
			}
			else
			{
				// The value counts cached chunks of up to 1048576 bytes each. While writing, only
				// the first chunk and the last one written on Close go into that cache.
				uint cash = 32; //32 MB data cashing on writing for better performance;
				Model.Data.Firebird.BinaryStream stream = new Model.Data.Firebird.BinaryStream(model_, (binary as Model.Data.Firebird.Binary).BinaryID, mode, cash);
				// Only writing streams are hooked, so the binary is told when written data is
				// finished.
				stream.StreamClosing += (binary as Model.Data.Firebird.Binary).StreamClosing;
				return stream;
			}
		}
		
		public override Bookmark CreateBookmark(TreeItem node, Cell cell, string title)
		{
			return new Model.Data.Firebird.Bookmark(model_, node, title, cell as Model.Data.Firebird.Cell);
		}
		
		public override BookmarkProperty CreateBookmarkProperty(Bookmark bookmark)
		{
			return new Model.Data.Firebird.BookmarkProperty(model_, bookmark as Model.Data.Firebird.Bookmark);
		}
		
		public override Attachment CreateAttachment(string filename, string description, System.IO.Stream sourceStream)
		{
			return new Model.Data.Firebird.Attachment(model_, filename, description, sourceStream);
		}
		
		public override AttachmentProperty CreateAttachmentProperty(Attachment attachment)
		{
			return new Model.Data.Firebird.AttachmentProperty(model_, attachment as Model.Data.Firebird.Attachment);
		}
		
		public override Model.Data.Utils.ModelUtils Utils
		{
			get 
			{
				// The utils object is created once, but it gets the current model on every access,
				// so a later SetModel reaches it.
				if (utils_ == null)
					utils_ = new Model.Data.Firebird.Utils.ModelUtils();
				utils_.SetModel(model_);
				return utils_;
			}
		}
		
		#endregion IComponentFactory
		
		/// <summary>
		/// Objects created earlier keep the model they were built with.
		/// </summary>
		public void SetModel(StorageModel model)
		{
			model_ = model;
		}
	}
}
