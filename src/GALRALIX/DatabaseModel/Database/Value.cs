/*
 * A single cell value that stores text, numbers and dates as a string and writes binary, image and
 * sound content to one of three places chosen by StorageType. Writing goes through the Data
 * setter, which also records MD5 and SHA1 hashes of binary content. Reading goes through
 * OpenStream and CloseStream, which share one reference-counted stream per value. Number, DateTime
 * and Image parse the stored form back, and CompareTo uses them to order values of the same type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using GALRALIX.DatabaseModel.Storage;
using GALRALIX.DatabaseModel.Disk;
using System.Drawing;
using Foundation;
using Foundation.Diagnostics;
using static GALRALIX.DatabaseModel.Common;
using Model.Data;
using Exception = System.Exception;

namespace GALRALIX.DatabaseModel.Database
{
    public class Value : DataEntity, ICloneable, IComparable
    {
        #region Fields
        private StorageType storageType;

        private DataType type;

        private Hashes hash = new Hashes();

        private string data;

        /// <summary>
        /// Suffix appended to the node's physical name to form the key for internally stored binary
        /// content.
        /// </summary>
        private string name = ".binary";

        private long offset_;

        private Stream stream_ = Stream.Null;

        private Node node;

        /// <summary>
        /// Counts OpenStream calls not yet matched by CloseStream; the stream is closed when the
        /// count returns to zero.
        /// </summary>
        private Int32 streamRefsCount_ = 0;

        #endregion

        #region Methods

        /// <summary>
        /// Type and storageType are assigned before Data because the Data setter switches on both.
        /// </summary>
        public Value(object data, DataType type, StorageType storageType, Node node)
        {
            this.node = node;
            this.storageType = storageType;
            this.type = type;
            this.Data = data;
        }

        public Value(object data, DataType type, Node node)
        {
            this.node = node;
            this.type = type;
            this.Data = data;
        }

        public Value(Node node)
        {
            this.node = node;
        }

        public Value()
        {
        }

        /// <summary>
        /// Adopts an already open stream as stream_, so OpenStream will rewind it instead of
        /// opening storage; data stays null and no hash is computed.
        /// </summary>
        public Value(Stream stream, DataType dataType, StorageType newStorageType)
        {
            this.stream_ = stream;
            this.type = dataType;
            this.storageType = newStorageType;
        }

        /// <summary>
        /// Numbers and dates are parsed back from the stored string before formatting; a null data
        /// string gives an empty string.
        /// </summary>
        public override string ToString()
        {
            if (data != null)
            {
                if (type == DataType.DateTime)
                    return DateTime.ToString();
                if (type == DataType.Number)
                    return Number.ToString();
                return data;
            }
            return string.Empty;
        }
        #endregion

        public void Clear()
        {
        }

        /// <summary>
        /// Hashes the bytes with MD5 and SHA1 and stores each as lowercase hex: 32 characters for
        /// the 16-byte MD5 digest and 40 for the 20-byte SHA1 digest. The MD5 text also becomes
        /// data, so Link and ToString return it for binary values.
        /// </summary>
        private void setHash(byte[] bytes)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] hashmd5Outputbytes = md5.ComputeHash(bytes);

            System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create();
            byte[] hashsha1Outputbytes = sha1.ComputeHash(bytes);

            System.Text.StringBuilder hashString = new System.Text.StringBuilder("");
            for (int i = 0; i < hashmd5Outputbytes.Length; i++)
                hashString.Append(hashmd5Outputbytes[i].ToString("x2"));
            hash.MD5 = hashString.ToString();
            hashString = new System.Text.StringBuilder("");

            for (int i = 0; i < hashsha1Outputbytes.Length; i++)
                hashString.Append(hashsha1Outputbytes[i].ToString("x2"));

            hash.SHA1 = hashString.ToString();
            data = hash.MD5;

        }

        [XmlIgnore]
        public Node Node
        {
            get { return node; }
            set { node = value; }
        }

        public StorageType StorageType
        {
            get { return storageType; }
            set { storageType = value; }
        }

        public string Name
        {
            get { return name; } 
            set { name = value; }
        }

        public DataType Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Link
        {
            get { return data; }
            set { data = value; }
        }

        public Hashes Hash
        {
            get
            {
                // Hashes are exposed only for binary, sound and image values; other types report
                // null.
                if (type == DataType.Binary || type == DataType.Sound || type == DataType.Image)
                    return hash;
                return null;
            }
            set { hash = value; }
        }

        public Int64 Offset
        {
            get { return offset_; }
            set { offset_ = value; }
        }

        [XmlIgnore]
        public object Data
        {
            // For Number the incoming object must be a boxed Int32 and for DateTime a DateTimeDS,
            // since the casts require them; the three text types are converted with
            // ConvertANSIString.
            set 
            {
                switch (Type)
                {
                    case DataType.Text:
                    case DataType.RtfText:
                    case DataType.MailText: data = Utils.StringConvertor.ConvertANSIString(value.ToString(), false); break;
                    case DataType.Number: data = ((Int32)value).ToString(); break;
                    case DataType.DateTime: data = (value as DateTimeDS).ForSave(); break;
                    case DataType.Image:
                    case DataType.Sound:
                    case DataType.Binary: 
                        // Binary data must arrive as a byte array. View storage is keyed by the
                        // entity id. External goes through CreateWriteStream and is skipped for an
                        // empty array, which leaves offset_ at 0. Any other storage type is
                        // written to the node's wrapper under PhisicalName plus name.
                        byte[] bytes = (byte[])value;

                        if (storageType == StorageType.View)
                        {
                            Stream writeStream = Stream.Null;
                            try
                            {
                                writeStream = Common.Model.ViewStorage.GetWriteStream(id.ToString());
                                using (BinaryWriter writer = new BinaryWriter(writeStream))
                                {
                                    writer.Write(bytes);
                                }
                            }
                            finally
                            {
                                writeStream.Close();
                            }
                        }
                        else if (storageType == StorageType.External)
                        {
                            if (bytes.Length != 0)
                            {
                                Stream writeStream = CreateWriteStream();
                                try
                                {
                                    using (BinaryWriter writer = new BinaryWriter(writeStream))
                                    {
                                        writer.Write(bytes);
                                    }
                                }
                                finally
                                {
                                    writeStream.Close();
                                }
                            }
                        }
                        else
                        {
                            node.Wrapper.SaveToStream(node.PhisicalName + name, bytes);
                        }

                        //set hash by content
                        setHash(bytes);
                        break;
                    default: throw new NotImplementedException();
                }
            }
        }

        [XmlIgnore]
        public Stream Stream
        {
            get{ return stream_;}
        }

        [XmlIgnore]
        public Int64 Number
        {
            get 
            {
                if (DataType.Number == Type)
                    return Convert.ToInt64(data,10);
                else
                    throw new NotSupportedException("Value type is not number"); 
            }
        }

        [XmlIgnore]
        public DateTimeDS DateTime
        {
            get 
            {
                if (DataType.DateTime == Type)
                    return new DateTimeDS(data);
                else
                    throw new NotSupportedException("Value type is not date value"); 
            }
        }

        [XmlIgnore]
        public Image Image
        {
            get 
            {
                // Opens the shared stream, copies it into memory and decodes the image;
                // CloseStream in finally gives back the reference even when decoding throws.
                if (DataType.Image == Type)
                {
                    try
                    {
                        OpenStream();
                        MemoryStream memory = new MemoryStream();
                        GALRALIX.DatabaseModel.Disk.Utils.Copy(Stream, memory);
                        return Foundation.Drawing.ImageFromStream(memory);
                    }
                    finally
                    {
                        CloseStream();
                    }
                }
                else
                    throw new NotSupportedException("Value type is not image"); 
            }
        }

        /// <summary>
        /// Only valid while offset_ is 0, that is, before external content has been written. Under
        /// ServiceEnum.Old it writes through an OldStream on this value with offset 0. Other
        /// services create a stream in the node's external storage, keep its offset in offset_ for
        /// OpenStream, and encrypt through WriteCryptoStream.
        /// </summary>
        public Stream CreateWriteStream()
        {
            if (0 != offset_)
                throw new Exception("Can create WriteCryptoStream for not empty Value");
            Stream result = Stream.Null;
            try
            {
                Stream extStream;
                if (Common.Service == ServiceEnum.Old)
                {
                    extStream = new OldStream(this);
                    offset_ = 0;
                    result = extStream;
                }
                else
                {
                    Disk.LDOStorage.Stream ldoStream = node.ExtStorage.CreateStream();
                    offset_ = ldoStream.StreamOffset;
                    extStream = ldoStream;
                    result = new WriteCryptoStream(extStream);
                }
            }
            catch
            {
                // If creation fails before result is assigned, result is still Stream.Null, so
                // closing it does nothing before the exception is rethrown.
                result.Close();
                throw;
            }
            return result;
        }

        /// <summary>
        /// Every call increments the count. The first call opens a stream for the storage type: the
        /// node wrapper for Internal; for External, a ReadCryptoStream over external storage at
        /// offset_, or over an empty stream when offset_ is 0; otherwise view storage by id. Later
        /// calls rewind the shared stream to the start, which also moves the position for other
        /// open readers. Non-binary types leave stream_ as Stream.Null.
        /// </summary>
        public void OpenStream()
        {
            lock (this)
            {
                streamRefsCount_++;
                if (stream_ == Stream.Null)
                    switch (Type)
                    {
                        case DataType.Image:
                        case DataType.Sound:
                        case DataType.Binary:
                            if (StorageType == StorageType.Internal)
                                stream_ = node.Wrapper.GetReadStream(node.PhisicalName + name);
                            else if (StorageType == StorageType.External)
                            {
                                if (offset_ != 0)
                                    stream_ = new ReadCryptoStream(node.ExtStorage.OpenStream(offset_));
                                else
                                    stream_ = new ReadCryptoStream(Stream.Null);
                            }
                            else
                                stream_ = Common.Model.ViewStorage.GetReadStream(id.ToString());
                            break;
                        default: break;
                    }
                else
                    stream_.Seek(0, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Each OpenStream needs one matching CloseStream. The last one closes the stream and
        /// resets it to Stream.Null, so the next OpenStream reopens storage.
        /// </summary>
        public void CloseStream()
        {
            lock (this)
            {
                streamRefsCount_--;
                if (streamRefsCount_ == 0)
                {
                    stream_.Close();
                    stream_ = Stream.Null;
                }
            }
        }


        #region ManageByXML
        /// <summary>
        /// offset_, name and stream_ are not copied, so a clone has the default name and offset.
        /// </summary>
        protected void CopyTo(ref Value clone)
        {
            clone.storageType = storageType;
            clone.type = type;
            clone.data = data;
            clone.hash = hash;
            clone.node = node;
        }

        /// <summary>
        /// Binary, image and sound values cannot be cloned. Any other value gets a new Value with
        /// the DataEntity part and the fields in CopyTo copied over.
        /// </summary>
        public override object Clone()
        {
            if (DataType.Binary == Type || DataType.Image == Type || DataType.Sound == Type)
            {
                Tracer.WriteLine("[ERROR]: object with type Binary or Image or Sound can't be clone");
                throw new InvalidOperationException( "[ERROR]: object with type Binary or Image or Sound can't be clone");
            }

            Value clone = new Value(null);
            DataEntity entity = clone;
            base.CopyTo(ref entity);
            CopyTo(ref clone);
            return clone;
        }
        #endregion



        /// <summary>
        /// Two numbers compare numerically and two dates compare as DateTimeDS; any other pair
        /// compares text. For example, Number values 9 and 10 put 9 first, while as text "10" would
        /// come before "9". A non-Value argument, including null, compares equal (0).
        /// </summary>
        public override int CompareTo(object obj)
        {
            Value value = obj as Value;
            if (null != value)
            {
                if (value.Type == DataType.Number && this.Type == DataType.Number)
                    return this.Number.CompareTo(value.Number);
                if (value.Type == DataType.DateTime && this.Type == DataType.DateTime)
                    return this.DateTime.CompareTo(value.DateTime);
                return ToString().CompareTo(value.ToString());
            }
            return 0;
        }
    }
}
