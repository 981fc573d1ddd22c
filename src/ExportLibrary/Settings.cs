/*
 * Holds two report options, serialized as "ReportSettings"; both default to true.
 */
using System;
using System.Xml.Serialization;

namespace ExportLibrary
{
    [Serializable]
    [XmlType(TypeName = "ReportSettings")]
    public class Settings
    {
    	public Settings()
    	{
    	}
       
        /// <summary>
        /// Stays true when a serialized Settings has no value for it.
        /// </summary>
        private bool showEmptyTables_ = true;
        public bool ShowEmptyTables
        {
            get
            {
                return showEmptyTables_;
            }
            set
            {
                showEmptyTables_ = value;
            }
        }


        /// <summary>
        /// Stays true unless set to false.
        /// </summary>
        private bool oneItemPerPage_ = true;
        public bool OneItemPerPage
        {
            get
            {
                return oneItemPerPage_;
            }
            set
            {
                oneItemPerPage_ = value;
            }
        }
    }
}
