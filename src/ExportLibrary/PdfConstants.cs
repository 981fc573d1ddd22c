using Domino = Model.Data;
using Main = ExportLibrary;

/// <summary>
/// Defines constants to use in PDF report generator
/// </summary>
namespace ExportLibrary
{
    /// <summary>
    /// Constants used in PDF report generator
    /// </summary>
    public class PdfConstants
    {
        /// <summary>
        /// Reports Tree Node has 8 XML tags and all child tags
        /// </summary>
        public const int REPORT_TREE_NODE_MINIMUM_NUMBER_OF_XML_TAGS = 8;
        /// <summary>
        /// Reports Table Node has 10 XML tags and all child tags
        /// </summary>
        public const int REPORT_TABLE_NODE_MINIMUM_NUMBER_OF_XML_TAGS = 10;
        /// <summary>
        /// Reports Cell has 6 XML tags and all child tags
        /// </summary>
        public const int REPORT_CELL_MINIMUM_NUMBER_OF_XML_TAGS = 6;
        /// <summary>
        /// Each Report Row has 1 subtag which represent a single property value
        /// </summary>
        public const int REPORT_ROW_NUMBER_VALUES_TAG = 1;
        /// <summary>
        /// Reports Row tag has total number of tags equal to number of tags multiplied by that constant
        /// </summary>
        public const double REPORT_ROW_TAG_MULTIPLIER = 1.8;
        /// <summary>
        /// Reports Table Node has 3 XML tags and all child tags
        /// </summary>
        public const int REPORT_ROW_MINIMUM_NUMBER_OF_XML_TAGS = 3;
        /// <summary>
        /// Reports Properties has 2 tags for each property row
        /// </summary>
        public const int REPORT_PROPERTIES_NUMBER_PROPERTY_TAG_ROWS_TAG = 2;
        /// <summary>
        /// Reports Node Hash has 4 XML tags and all child tags
        /// </summary>
        public const int REPORT_NODE_HASH_MINIMUM_NUMBER_OF_XML_TAGS = 4;
    }
}
