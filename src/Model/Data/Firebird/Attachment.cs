using System;
using System.IO;
using Model.Data.Storage.Firebird;

namespace Model.Data.Firebird
{
    /// <summary>
    /// A file attached to the case. The file is stored in the case database in 1 MB pieces.
    /// </summary>
    public class Attachment : Data.Attachment
    {
        /// <summary>
        /// 
        /// </summary>
        protected StorageModel model_;
        /// <summary>
        /// 
        /// </summary>
        protected string fullFileName_;
        /// <summary>
        /// 
        /// </summary>
        protected long size_;

        /// <summary>
        /// A new attachment is written to the database at once: its row, the content of the
        /// stream and its properties.
        /// </summary>
        public Attachment(StorageModel model, string fileName, string description, Stream sourceStream)
        {
            model_ = model;
            fullFileName_ = fileName;
            fileName_ = Path.GetFileName(fileName);
            description_ = description;
            id_ = FirebirdCaseWrapper.AddAttachment(model_, this);
            if (sourceStream != null)
            {
                byte[] buffer = new byte[1048576];
                int count;
                while ((count = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] data = new byte[count];
                    Buffer.BlockCopy(buffer, 0, data, 0, count);
                    FirebirdCaseWrapper.AddAttachmentData(model_, id_, DataType.Binary, data, DataCryptType.Crypt_Full_Final);
                    size_ += count;
                }
            }
            properties_ = model_.Factory.CreateAttachmentProperty(this);
        }

        /// <summary>
        /// Rebuilds a stored attachment. Nothing is written back.
        /// </summary>
        protected Attachment(StorageModel model, int id, string fileName, string description, Data.AttachmentProperty property)
        {
            model_ = model;
            id_ = id;
            fullFileName_ = fileName;
            fileName_ = Path.GetFileName(fileName);
            description_ = description;
            properties_ = property;
        }

        /// <summary>
        /// 
        /// </summary>
        public static Attachment FromData(StorageModel model, int id, string fileName, string description, Data.AttachmentProperty property)
        {
            return new Attachment(model, id, fileName, description, property);
        }

        /// <summary>
        /// The full name of the file as it was attached.
        /// </summary>
        public string FullFileName
        {
            get { return fullFileName_; }
        }

        /// <summary>
        /// The size of the stored content in bytes; known for a new attachment only.
        /// </summary>
        public long Size
        {
            get { return size_; }
        }

        /// <summary>
        /// Stores the description.
        /// </summary>
        public override void Commit()
        {
            FirebirdCaseWrapper.UpdateAttachment(model_, this);
        }
    }
}
