namespace Model.Data.Sorter
{
    /// <summary>
    /// What the detector found in a file: its category and where the data lies in the stream.
    /// </summary>
    public class DetectInfo
    {
        /// <summary>
        /// Position of data in stream, in bytes.
        /// </summary>
        public struct StreamPosition
        {
            public ulong offset, length;
        }

        private int fileID_;
        private CategoryType categoryID_;
        private StreamPosition streamPosition_;

        /// <param name="fileID">ID of the tree item that holds the file</param>
        public DetectInfo(int fileID, CategoryType categoryID, ulong offset, ulong length)
        {
            fileID_ = fileID;
            categoryID_ = categoryID;
            streamPosition_.offset = offset;
            streamPosition_.length = length;
        }

        public int FileID
        {
            get { return fileID_; }
        }

        public CategoryType CategoryID
        {
            get { return categoryID_; }
        }

        public StreamPosition StreamLocation
        {
            get { return streamPosition_; }
        }
    }
}
