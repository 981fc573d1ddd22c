/*
 * Holds product name, version and site together with a flag for showing empty tables, as a data
 * entity with no behaviour beyond its properties.
 */
using System;

namespace GALRALIX.DatabaseModel.Database
{
    public class ProductInfo : DataEntity
    {
        public ProductInfo()
        {
        }

        /// <summary>
        /// No field is initialized, so the strings start null and ShowEmptyTables starts false.
        /// </summary>
        private Boolean showEmptyTables_;
        public Boolean ShowEmptyTables
        {
            get { return showEmptyTables_; }
            set { showEmptyTables_ = value; }
        }

        private string productSite_;
        public string ProductSite
        {
            get { return productSite_; }
            set { productSite_ = value; }
        }

        private string productName_;
        public string ProductName
        {
            get { return productName_; }
            set { productName_ = value; }
        }

        private string productVersion_;
        public string ProductVersion
        {
            get { return productVersion_; }
            set { productVersion_ = value; }
        }
    }
}
