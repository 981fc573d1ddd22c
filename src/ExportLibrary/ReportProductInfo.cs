/*
 * Carries a product's name, version and site as an XML-serializable "ProductInfo" item, copied
 * from a ProductInfo.
 */
using System;

using Model.Data;
using System.Xml.Serialization;

namespace ExportLibrary
{
    [Serializable]
    [XmlType(TypeName = "ProductInfo")]
    public class ReportProductInfo
    {
        public ReportProductInfo()
        {
            id_ = IDGenerator.Next();
        }

        /// <summary>
        /// Copies the three strings from info, which must be non-null. Unlike the parameterless
        /// constructor, it assigns no random ID, so ID stays -1.
        /// </summary>
        public ReportProductInfo(ProductInfo info)
        {
            productName_ = info.ProductName;
            productVersion_ = info.ProductVersion;
            productSite_ = info.ProductSite;
        }

        /// <summary>
        /// All three strings start as null, not empty, when the parameterless constructor is used
        /// and nothing sets them.
        /// </summary>
        private string productName_;
        public string ProductName
        {
            get
            {
                return productName_;
            }
            set
            {
                productName_ = value;
            }
        }

        private string productVersion_;
        public string ProductVersion
        {
            get
            {
                return productVersion_;
            }
            set
            {
                productVersion_ = value;
            }
        }

        private string productSite_;
        public string ProductSite
        {
            get
            {
                return productSite_;
            }
            set
            {
                productSite_ = value;
            }
        }
        /// <summary>
        /// Stays -1 unless the parameterless constructor or a caller sets it.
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

    }
}
