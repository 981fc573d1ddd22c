/*
 * Holds a product's site, name and version as plain strings. The setters do no checks, and each
 * value stays null until it is set.
 */
using System;

namespace Model.Data
{
    public class ProductInfo
    {
        private string productSite_;
        private string productName_;
        private string productVersion_;

        public string ProductSite
        {
            get { return productSite_; }
            set { productSite_ = value; }
        }
        public string ProductName
        {
            get { return productName_; }
            set { productName_ = value; }
        }
        /// <summary>
        /// Version of the product
        /// </summary>
        public string ProductVersion
        {
            get { return productVersion_; }
            set { productVersion_ = value; }
        }
    }
}
