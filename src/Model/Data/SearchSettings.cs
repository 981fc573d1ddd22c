/*
 * Holds the search dialog's state: a file mask, a text expression, a hex expression in both byte
 * and string form, code page and locale names, and flags for text search, hex search, case, whole
 * word and saving history. Clone returns a new instance with the same values and its own copy of
 * the hex byte array.
 */
using System;

namespace Model.Data
{
    /// <summary>
    /// Data holder structure for search dialog state
    /// </summary>
    public class SearchSettings : ICloneable
    {
        public SearchSettings() { }

        /// <summary>
        /// "*.*" is the default mask. All other strings start empty, and the hex byte array starts
        /// null.
        /// </summary>
        string fileMask_ = "*.*";
        string searchTextExpression_ = string.Empty;
        /// <summary>
        /// The byte array and SearchHexExpressionAsString are separate fields, and nothing in this
        /// class keeps one in step with the other.
        /// </summary>
        byte[] searchHexExpression_;
        string searchHexExpressionAsString_ = string.Empty;
        string activeCodePage_ = string.Empty;
        string activeLocale_ = string.Empty;

        /// <summary>
        /// Text search and hex search are independent flags, both off by default, so a new instance
        /// selects neither.
        /// </summary>
        bool searchText_ = false;
        bool searchHex_ = false;

        bool matchCase_ = false;
        bool wholeWord_ = false;

        /// <summary>
        /// History saving is the only flag that defaults to true.
        /// </summary>
        bool saveHistory_ = true;

        public string FileMask
        {
            get
            {
                return fileMask_;
            }
            set
            {
                fileMask_ = value;
            }
        }

        public string SearchTextExpression
        {
            get
            {
                return searchTextExpression_;
            }
            set
            {
                searchTextExpression_ = value;
            }
        }

        public byte[] SearchHexExpression
        {
            get
            {
                return searchHexExpression_;
            }
            set
            {
                searchHexExpression_ = value;
            }
        }

        public string SearchHexExpressionAsString
        {
            get
            {
                return searchHexExpressionAsString_;
            }
            set
            {
                searchHexExpressionAsString_ = value;
            }
        }

        public string ActiveCodePage
        {
            get
            {
                return activeCodePage_;
            }
            set
            {
                activeCodePage_ = value;
            }
        }

        public string ActiveLocale
        {
            get
            {
                return activeLocale_;
            }
            set
            {
                activeLocale_ = value;
            }
        }

        public bool SearchText
        {
            get
            {
                return searchText_;
            }
            set
            {
                searchText_ = value;
            }
        }

        public bool SearchHex
        {
            get
            {
                return searchHex_;
            }
            set
            {
                searchHex_ = value;
            }
        }

        public bool MatchCase
        {
            get
            {
                return matchCase_;
            }
            set
            {
                matchCase_ = value;
            }
        }

        public bool WholeWord
        {
            get
            {
                return wholeWord_;
            }
            set
            {
                wholeWord_ = value;
            }
        }

        public bool SaveHistory
        {
            get
            {
                return saveHistory_;
            }
            set
            {
                saveHistory_ = value;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// The copy is built field by field through the private fields, so a new field must be
        /// added here or clones will carry its default value.
        /// </summary>
        public object Clone()
        {
            SearchSettings settings = new SearchSettings();

            settings.saveHistory_ = this.saveHistory_;

            // String.Clone returns the same instance, which is harmless because strings are
            // immutable. A null string field makes Clone throw NullReferenceException here or on
            // the lines below.
            settings.fileMask_ = this.fileMask_.Clone() as string;
            settings.searchTextExpression_ = this.searchTextExpression_.Clone() as string;
            // The hex array is copied so the clone and the source do not share bytes, and a null
            // array stays null.
            settings.searchHexExpression_ = this.searchHexExpression_ == null ? null : this.searchHexExpression_.Clone() as byte[];
            settings.searchHexExpressionAsString_ = this.searchHexExpressionAsString_.Clone() as string;
            settings.activeCodePage_ = this.activeCodePage_.Clone() as string;
            settings.activeLocale_ = this.activeLocale_.Clone() as string;

            settings.searchText_ = this.searchText_;
            settings.searchHex_ = this.searchHex_;

            settings.matchCase_ = this.matchCase_;
            settings.wholeWord_ = this.wholeWord_;

            settings.saveHistory_ = saveHistory_;

            return settings;
        }

        #endregion
    }
}
