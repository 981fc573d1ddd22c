/*
 * Wraps a Bookmark as an XML-serializable "Bookmark" item. It holds the title, the ID of the item
 * the bookmark points at, and a grid with one two-cell row per property pair. Both constructors
 * give the instance a random ID.
 */
using System;
using System.Collections.Generic;

using Model.Data;
using System.Xml.Serialization;

namespace ExportLibrary
{
    [Serializable]
    [XmlType(TypeName = "Bookmark")]
    public class ReportBookmark
    {
        public ReportBookmark()
        {
            id_ = IDGenerator.Next();
        }

        /// <summary>
        /// Reads bookmark.Node and bookmark.Properties directly, so the bookmark and its node must
        /// be non-null.
        /// </summary>
        public ReportBookmark(Bookmark bookmark)
        {
            id_ = IDGenerator.Next();
            title_ = bookmark.Title;
            // A table node with a value links to "Row" plus the cell's RowID; for example, RowID
            // 42 gives "Row42". If that value is not a Firebird Cell, the link stays empty. Any
            // other bookmark, including a table node with no value, links to its node's ID.
            if (Meaning.Table == bookmark.Node.Meaning && null != bookmark.Value)
            {
                Model.Data.Firebird.Cell cell = bookmark.Value as Model.Data.Firebird.Cell;
                if (null != cell)
                {
                    linkItemID_ = "Row" + cell.RowID.ToString();
                }
            }
            else
            {
                linkItemID_ = bookmark.Node.ID.ToString();
            }

            data = new ReportTableNode();

            // Each property pair becomes a row of key text and value text, and each cell keeps its
            // PropertyCell.
            foreach (KeyValuePair<PropertyCell, PropertyCell> pair in bookmark.Properties)
            {
                ReportRow row = new ReportRow();
                row.Values.Add(new ReportCell(pair.Key.ToString(), pair.Key));
                row.Values.Add(new ReportCell(pair.Value.ToString(), pair.Value));
                data.AddRow(row);
            }
        }

        private int id_ = -1;
        public int ID
        {
            get
            {
                return id_;
            }
            set
            {
                id_ = value;
            }
        }

        private string title_ = String.Empty;
        public string Title
        {
            get
            {
                return title_;
            }
            set
            {
                title_ = value;
            }
        }

        private string linkItemID_ = String.Empty;
        public string LinkItemID
        {
            get
            {
                return linkItemID_;
            }
            set
            {
                linkItemID_ = value;
            }
        }

        ReportTableNode data;
        public ReportTableNode BookmarkGridValue
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
    }
}
