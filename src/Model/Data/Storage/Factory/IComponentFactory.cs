/*
 * Declares how a storage backend builds every kind of model object: tree nodes, tables with their
 * rows, columns and cells, binaries and their streams, bookmarks, attachments and their property
 * views, plus the model utilities. Each item is created under its owner: a table under a tree
 * item, a row under a table, a cell at a row and column.
 */
using System.IO;

namespace Model.Data.Storage.Factory
{
    /// <summary>
    /// Abstract factory of the model's items for one storage.
    /// </summary>
    public abstract class IComponentFactory
    {
        public abstract TreeItem CreateTreeNode(TreeItem parent, string title, Meaning meaning);
        public abstract Table CreateTable(TreeItem parent, string title);
        public abstract Row CreateRow(Table table);
        public abstract Column CreateColumn(Table table, PropertyCell headerCell, ColumnType type);

        /// <summary>
        /// These overloads differ only in how the value is given: as text, raw bytes, a date-time
        /// container, an int, a long, or copied from an existing cell.
        /// </summary>
        public abstract Cell CreateCell(Row row, Column column, DataType type, string text);
        public abstract Cell CreateCell(Row row, Column column, DataType type, byte[] data);
        public abstract Cell CreateCell(Row row, Column column, DateTimeContainer dataTime);
        public abstract Cell CreateCell(Row row, Column column, int value);
        public abstract Cell CreateCell(Row row, Column column, long value);
        public abstract Cell CreateCell(Row row, Column column, Cell originalCell);
        /// <summary>
        /// Takes no row or column, because a PropertyCell has no parent in the tree.
        /// </summary>
        public abstract PropertyCell CreatePropertyCell(string text);

        public abstract Binary CreateBinary(TreeItem parent, string title);
        public abstract Stream CreateBinaryStream(Binary binary, Binary.AccessMode mode, uint cashSize);

        public abstract Bookmark CreateBookmark(TreeItem node, Cell cell, string title);
        public abstract BookmarkProperty CreateBookmarkProperty(Bookmark bookmark);
        public abstract Attachment CreateAttachment(string filename, string description, Stream sourceStream);
        public abstract AttachmentProperty CreateAttachmentProperty(Attachment attachment);

        public abstract Model.Data.Utils.ModelUtils Utils { get; }
    }
}
