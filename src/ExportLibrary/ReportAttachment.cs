/*
 * Wraps an Attachment as an XML-serializable item named "Attachment". The wrapping constructor
 * copies the file name and builds a two-column grid: a Description row, a Creation Time row, then
 * one row per property pair. The source Attachment is kept but not written to XML, so only the ID,
 * file names and grid are serialized. Both constructors give the instance a random ID.
 */
using System;
using System.Collections.Generic;

using Model.Data;
using System.Xml.Serialization;

namespace ExportLibrary
{
    [Serializable]
    [XmlType(TypeName = "Attachment")]
    public class ReportAttachment
    {
        public ReportAttachment()
        {
            id_ = IDGenerator.Next();
        }

        /// <summary>
        /// The attachment must be non-null, because its FileName, Description, CreationTime and
        /// Properties are read directly.
        /// </summary>
        public ReportAttachment(Attachment attachment)
        {
            id_ = IDGenerator.Next();
            attachment_ = attachment;

            fileName_ = attachment.FileName;

            data_ = new ReportTableNode();

            ReportRow row = new ReportRow();
            row.Values.Add(new ReportCell("Description"));
            row.Values.Add(new ReportCell(attachment.Description));
            data_.AddRow(row);

            row = new ReportRow();
            row.Values.Add(new ReportCell("Creation Time"));
            row.Values.Add(new ReportCell(attachment.CreationTime));
            data_.AddRow(row);

            // Each property pair becomes one row, with the key text and the value text. Each cell
            // also keeps its PropertyCell.
            foreach (KeyValuePair<PropertyCell, PropertyCell> pair in attachment.Properties)
            {
                row = new ReportRow();
                row.Values.Add(new ReportCell(pair.Key.ToString(), pair.Key));
                row.Values.Add(new ReportCell(pair.Value.ToString(), pair.Value));
                data_.AddRow(row);
            }
        }

        /// <summary>
        /// Both constructors always replace the -1 default with a random ID.
        /// </summary>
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

        private string fileName_ = string.Empty;
        public string FileName
        {
            get
            {
                return fileName_;
            }
            set
            {
                fileName_ = value;
            }
        }

        /// <summary>
        /// Starts empty, and nothing in this class fills it.
        /// </summary>
        private string uniqueFileName_ = string.Empty;
        public string UniqueFileName
        {
            get
            {
                return uniqueFileName_;
            }
            set
            {
                uniqueFileName_ = value;
            }
        }

        ReportTableNode data_;
        public ReportTableNode AttachmentGridValue
        {
            get
            {
                return data_;
            }
            set
            {
                data_ = value;
            }
        }

        Attachment attachment_;
        /// <summary>
        /// The property is read-only and ignored by XML, so an instance built by deserialization
        /// has it null.
        /// </summary>
        [XmlIgnore]
        public Attachment Attachment
        {
            get
            {
                return attachment_;
            }
        }
    }
}
