/*
 * Imports a file from disk into the model's view storage and describes it for display. The
 * constructor copies the file content under a storage name derived from the file name, records
 * size and time, then builds a two-column grid of those facts. GetStream and Save read the stored
 * content back under the same storage name. The storage name is recomputed whenever FileName is
 * assigned.
 */
using System;
using GALRALIX.DatabaseModel.Collections;
using System.IO;
using System.Xml.Serialization;
using Model.Data;
using GALRALIX.DatabaseModel.Disk;
using Foundation;
using Foundation.Diagnostics;
using static GALRALIX.DatabaseModel.Common;

namespace GALRALIX.DatabaseModel.Database
{
    public class Attachment
    {
        #region Ctor
        public Attachment()
        {
        }

        /// <summary>
        /// The FileName assignment must come before the copy, because its setter computes
        /// physName_, the key the content is stored under.
        /// </summary>
        public Attachment(string fFullName, string description)
        {
            FileInfo file = new FileInfo(fFullName);

            FullFileName = fFullName;
            FileName = file.Name;
            Description = description;

            // Both streams start as Stream.Null so the finally block can close them even when
            // opening the file throws.
            Stream readStream = Stream.Null;
            Stream writeStream = Stream.Null;
            try
            {
                readStream = new FileStream(fFullName, FileMode.Open, FileAccess.Read);

                // Under ServiceEnum.Old the whole file is read into one array and saved in a
                // single call; other services copy stream to stream into a view storage write
                // stream.
                if (Common.Service == ServiceEnum.Old)
                {
                    byte[] bytes = new byte[readStream.Length];
                    readStream.Read(bytes, 0, bytes.Length);
                    Common.Model.ViewStorage.SaveToStream(physName_, bytes);
                }
                else
                {
                    writeStream = Common.Model.ViewStorage.GetWriteStream(physName_);
                    GALRALIX.DatabaseModel.Disk.Utils.Copy(readStream, writeStream);
                }

                // Set after the copy so that the grid built next shows the size and time; a
                // failure on the way skips both and the grid.
                FileSize = readStream.Length.ToString();
                CreationTime = (DateTime.Now).ToString();

                InitGridValue();
            }
            catch (Exception exc)
            {
                // Failures are reported and traced, not rethrown, so the object is still
                // constructed, with FileSize null and no grid.
                SystemClass.ShowMessageBox("Error reading file", "File error");
                Tracer.WriteLine(exc.Message);
                FileSize = null;
            }
            finally
            {
                readStream.Close();
                writeStream.Close();
            }
        }
        #endregion

        #region Fields
        private string fileName_;
        private string physName_;
        private string description_;
        private string creationTime_;
        private string fileSize_;
        private GridValue gridValue_;
        private string fullFileName_;
        private string uniqueFileName_;
        #endregion

        #region Methods

        /// <summary>
        /// Save closes the stream it gets here; other callers must close it themselves.
        /// </summary>
        public Stream GetStream()
        {
            return Common.Model.ViewStorage.GetReadStream(physName_);
        }

        /// <summary>
        /// Builds a fresh grid with columns Name and Value and three rows: Description, Creation
        /// time and File size (bytes). Each row pairs a label with the current property text.
        /// Calling it again replaces the earlier grid.
        /// </summary>
        public void InitGridValue()
        {
            this.GridValue = new GridValue();
            
            Column colHeader = new Column();
            colHeader.Title = "Name";
            
            Column colValue = new Column();
            colValue.Title = "Value";
            
            this.GridValue.Columns.Add(colHeader);
            this.GridValue.Columns.Add(colValue);
            
            Row headerRow = this.GridValue.AddRow();
            Value name = new Value("Description", DataType.Text, null);
            Value val = new Value(Description, DataType.Text, null);
            headerRow.AddValue(name);
            headerRow.AddValue(val);

            Row creationTime = this.GridValue.AddRow();
            name = new Value("Creation time", DataType.Text, null);
            val = new Value(CreationTime, DataType.Text, null);
            creationTime.AddValue(name);
            creationTime.AddValue(val);

            Row size = this.GridValue.AddRow();
            name = new Value("File size (bytes)", DataType.Text, null);
            val = new Value(FileSize, DataType.Text, null);
            size.AddValue(name);
            size.AddValue(val);
        }
        #endregion
        
        #region Properties
        public string FileName
        {
            get { return fileName_; }
            // Also derives physName_ through Data.CorrectName against view storage, replacing any
            // value set earlier through PhysName.
            set
            {
                fileName_ = value;
                physName_ = Data.CorrectName(fileName_, Common.Model.ViewStorage);
            }
        }

        public string FullFileName
        {
            get { return fullFileName_; }
            set { fullFileName_ = value; }
        }

        public string UniqueFileName
        {
            get { return uniqueFileName_; }
            set { uniqueFileName_ = value; }
        }

        public string Description
        {
            get { return description_; }
            set { description_ = value; }
        }

        public string PhysName
        {
            get { return physName_; }
            set
            {
                physName_ = value;
            }
        }

        public string CreationTime
        {
            get { return creationTime_; }
            set { creationTime_ = value; }
        }

        public string FileSize
        {
            get { return fileSize_; }
            set { fileSize_ = value; }
        }

        public GridValue GridValue
        {
            get { return gridValue_; }
            set { gridValue_ = value; }
        }
        #endregion
        public override string ToString()
        {
            return fileName_.ToString();
        }

        /// <summary>
        /// Two attachments are equal when file name, description, creation time and size text all
        /// match; PhysName, FullFileName and UniqueFileName are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (false == FileName.Equals((obj as Attachment).FileName)) return false;
            if (false == Description.Equals((obj as Attachment).Description)) return false;
            if (false == CreationTime.Equals((obj as Attachment).CreationTime)) return false;
            if (false == FileSize.Equals((obj as Attachment).FileSize)) return false;
            return true;
        }

        /// <summary>
        /// Copies the stored content to the given path; FileMode.Create overwrites an existing file
        /// there.
        /// </summary>
        public void Save(string fileName)
        {
            Stream readStream = Stream.Null;
            Stream writeStream = Stream.Null;
            try
            {
                readStream = GetStream();
                writeStream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                GALRALIX.DatabaseModel.Disk.Utils.Copy(readStream, writeStream);
            }
            finally
            {
                readStream.Close();
                writeStream.Close();
            }
        }
    }
}
