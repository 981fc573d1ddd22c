/*
 * Abstract property set for an attachment, built on Properties: subclasses implement the string
 * Size, FileName and CreationTime accessors and may keep the matching cells in the protected
 * PropertyCell fields declared here.
 */
using System;

namespace Model.Data
{
    /// <summary>
    /// Base class for attachment property
    /// </summary>
    public abstract class AttachmentProperty : Properties
    {
        #region Variables
        /// <summary>
        /// Name of file
        /// </summary>
        protected PropertyCell fileNameName_;
        protected PropertyCell fileName_;

        protected PropertyCell sizeName_;
        protected PropertyCell size_;
        #endregion

        /// <summary>
        /// The attachment id is handed to Properties as its node ID.
        /// </summary>
        protected AttachmentProperty(int idAttachment)
            : base(idAttachment)
        { }

        public abstract String Size
        {
            get;
            set;
        }

        public abstract String FileName
        {
            get;
            set;
        }

        public abstract String CreationTime
        {
            get;
            set;
        }
    }
}
