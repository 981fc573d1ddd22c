/*
 * Base for the properties of a bookmark, kept as seven fixed pairs of name and value cells.
 * Subclasses supply the cells and the seven string properties. Update turns a name into a property
 * setter by comparing it with each name cell's text. Adding, inserting and clearing all throw, so
 * the set of pairs cannot change.
 */
using System;
using System.Collections.Generic;

namespace Model.Data
{
    /// <summary>
    /// Base class for bookmark property: seven fixed name/value pairs
    /// </summary>
    public abstract class BookmarkProperty : Properties
    {
        #region Variables
        /// <summary>
        /// None of these cells is assigned here. A subclass must set at least the name cells before
        /// Update runs, because Update calls ToString on each of them.
        /// </summary>
        protected PropertyCell shortDescriptionName_;
        protected PropertyCell shortDescription_;
        protected PropertyCell detailDescriptionName_;
        protected PropertyCell detailDescription_;
        protected PropertyCell fileNameName_;
        protected PropertyCell fileName_;
        protected PropertyCell pathName_;
        protected PropertyCell path_;
        protected PropertyCell textName_;
        protected PropertyCell text_;
        protected PropertyCell addedTimestampName_;
        protected PropertyCell addedTimestamp_;
        protected PropertyCell editedTimestampName_;
        protected PropertyCell editedTimestamp_;
        #endregion

        /// <summary>
        /// The bookmark ID serves as the node ID of the base class.
        /// </summary>
        public BookmarkProperty(int bookmarkId)
            : base(bookmarkId)
        { }

        /// <summary>
        /// These setters are the only way Update writes values, so each subclass decides how a
        /// value reaches its value cell.
        /// </summary>
        public abstract String Path { get; set; }
        public abstract String FileName { get; set; }
        public abstract String ShortDescription { get; set; }
        public abstract String DetailDescription { get; set; }
        public abstract String Text { get; set; }
        public abstract String AddedTimestamp { get; set; }
        public abstract String EditedTimestamp { get; set; }

        #region Properties Members
        /// <summary>
        /// Sets the value of the pair with this name through its property; other names are
        /// ignored.
        /// </summary>
        public override void Update(string name, string value)
        {
            // The comparison is an ordinal, case-sensitive string ==. The first match wins, and an
            // unknown name changes nothing. For example, a name equal to the text of fileNameName_
            // fails the first two tests and sets FileName.
            if (shortDescriptionName_.ToString() == name)
                ShortDescription = value;
            else if (detailDescriptionName_.ToString() == name)
                DetailDescription = value;
            else if (fileNameName_.ToString() == name)
                FileName = value;
            else if (pathName_.ToString() == name)
                Path = value;
            else if (textName_.ToString() == name)
                Text = value;
            else if (addedTimestampName_.ToString() == name)
                AddedTimestamp = value;
            else if (editedTimestampName_.ToString() == name)
                EditedTimestamp = value;
        }

        public override void Update(List<KeyValuePair<string, string>> propertyList)
        {
            // Pairs are applied in list order, so a key that appears twice ends up with its last
            // value. A null list throws.
            foreach (KeyValuePair<string, string> property in propertyList)
                Update(property.Key, property.Value);
        }

        /// <summary>
        /// The pairs are fixed, so none can be added, inserted or removed.
        /// </summary>
        public override void Add(PropertyCell name, PropertyCell value)
        {
            throw new NotSupportedException();
        }

        public override void Insert(string name, string value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clear throws too, because emptying would remove the fixed pairs.
        /// </summary>
        public override void Clear()
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
