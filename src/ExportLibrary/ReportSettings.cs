/*
 * Holds the options for one report, set once through the constructor and read back through
 * properties; only IncludeEmptyTables and OneItemPerPage can be changed afterwards.
 */
using Domino = Model.Data;

namespace ExportLibrary
{
    public class ReportSettings
    {
        private string _fileName, _xslFile, _type, _appName;
        private bool _isSelected, _includeCaseInfo, _includeAttachments, _includeProductInfo, _includeEmptyTables, _oneItemPerPage, _showUnparsed, _includeTextData;
        private string[] _saveBinaryNodeTypes;

        /// <summary>
        /// Every value is stored as passed; no argument is checked for null or emptiness.
        /// </summary>
        public ReportSettings(string fileName, string xslFile, bool isSelected, string type, string appName, bool includeCaseInfo, bool includeAttachments, bool includeProductInfo, bool showUnparsed, string[] saveBinaryNodeTypes, bool includeEmptyTables, bool oneItemPerPage, bool includeTextData)
        {
            _fileName = fileName;
            _xslFile = xslFile;
            _isSelected = isSelected;
            _type = type;
            _appName = appName;
            _includeCaseInfo = includeCaseInfo;
            _includeAttachments = includeAttachments;
            _includeProductInfo = includeProductInfo;
            _showUnparsed = showUnparsed;
            // The caller's array itself is kept, so later changes to its entries change what
            // NeedSaveNodeBinary returns.
            _saveBinaryNodeTypes = saveBinaryNodeTypes;
            _includeEmptyTables = includeEmptyTables;
            _oneItemPerPage = oneItemPerPage;
            _includeTextData = includeTextData;
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public string XslFile
        {
            get { return _xslFile; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
        }

        public string Type
        {
            get { return _type; }
        }

        public string AppName
        {
            get { return _appName; }
        }

        public bool IncludeCaseInfo
        {
            get { return _includeCaseInfo; }
        }

        public bool IncludeAttachments
        {
            get { return _includeAttachments; }
        }

        public bool IncludeProductInfo
        {
            get { return _includeProductInfo; }
        }

        public bool ShowUnparsed
        {
            get { return _showUnparsed; }
        }

        public bool IncludeEmptyTables
        {
            get { return _includeEmptyTables; }
            set { _includeEmptyTables = value; }
        }

        public bool OneItemPerPage
        {
            get { return _oneItemPerPage; }
            set { _oneItemPerPage = value; }
        }

        public bool IncludeTextData
        {
            get { return _includeTextData; }
        }

        /// <summary>
        /// Decides per node type whether binary data is saved: nodeType's string form from
        /// System.Convert.ToString must equal one entry exactly, so an empty list saves none.
        /// </summary>
        public bool NeedSaveNodeBinary(Domino.IconType nodeType)
        {
            if (_saveBinaryNodeTypes == null)
            {
                // Null is the no-filter case and saves every type, unlike an empty array, which
                // falls through to false.
                return true;
            }

            foreach (string temp in _saveBinaryNodeTypes)
            {
                // String equality here is ordinal and case-sensitive, so an entry differing only
                // in letter case does not match.
                if (System.Convert.ToString(nodeType) == temp)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
