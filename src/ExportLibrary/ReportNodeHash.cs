/*
 * Holds an MD5 string and a SHA1 string as an XML-serializable "Hash" item, copied from a Hashes
 * object.
 */
using System;
using System.Xml.Serialization;

using Model.Data;

namespace ExportLibrary
{
    /// <summary>
    /// Зачем сделал свой класс?
    /// Потому что Hasehs не сериализуется. 
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "Hash")]
    public class ReportNodeHash
    {
        public ReportNodeHash()
        {
            id_ = IDGenerator.Next();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one draws no random ID, so ID stays -1. A
        /// null hashes argument leaves both strings empty.
        /// </summary>
        public ReportNodeHash(Hashes hashes)
        {

            if (null != hashes)
            {
                md5_ = hashes.MD5;
                sha1_ = hashes.SHA1;
            }
        }

        /// <summary>
        /// Empty by default, so both strings stay non-null even when no Hashes is given.
        /// </summary>
        private string md5_ = String.Empty;
        public string MD5
        {
            get
            {
                return md5_;
            }
            set
            {
                md5_ = value;
            }
        }

        private string sha1_ = String.Empty;
        public string SHA1
        {
            get
            {
                return sha1_;
            }
            set
            {
                sha1_ = value;
            }
        }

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
