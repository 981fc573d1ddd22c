using Model.Data.Sorter;

namespace GALRALIX.DatabaseModel.Database
{
	using System;

	/// <summary>
	/// Summary description for DetectInfo.
	/// </summary>
	[Serializable()]
	public class DetectInfo
	{
		/// <summary>
		/// Position of data in stream, in bytes.
		/// </summary>
		public struct StreamPosition
		{
			/// <summary>
			/// Offset and length in bytes
			/// </summary>
			public long offset, length;
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public DetectInfo()
		{
			// A default instance has file 0, an empty position and the Unknown category.
			fileID_ = 0;
			streamPosition_.offset = 0;
			streamPosition_.length = 0;
			categoryID_ = CategoryType.Unknown;
		}

		/// <summary>
		/// Constructor without streamOffset and streamLength
		/// </summary>
		/// <param name="fileID">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="categoryID">
		/// A <see cref="CategoryType"/>
		/// </param>
		public DetectInfo(int fileID, CategoryType categoryID)
		{
			fileID_ = fileID;
			// Without a position, offset and length stay zero, the same as the default.
			streamPosition_.offset = 0;
			streamPosition_.length = 0;
			categoryID_ = categoryID;
		}

		/// <summary>
		/// Constructor with streamOffset and streamLength
		/// </summary>
		/// <param name="fileID">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="categoryID">
		/// A <see cref="CategoryType"/>
		/// </param>
		/// <param name="streamOffset">
		/// A <see cref="System.Int64"/>
		/// </param>
		/// <param name="streamLength">
		/// A <see cref="System.Int64"/>
		/// </param>
		public DetectInfo(int fileID, CategoryType categoryID, long streamOffset, long streamLength)
		{
			fileID_ = fileID;
			// The signature takes the category first, then offset, then length.
			streamPosition_.offset = streamOffset;
			streamPosition_.length = streamLength;
			categoryID_ = categoryID;
		}
		
		#region Members
		
		/// <summary>
		/// Property get/set for field fileID_
		/// </summary>
		public int FileID
		{
			set{ fileID_ = value; }
			get{ return fileID_; }
		}

		/// <summary>
		/// Property get/set for field categoryID_
		/// </summary>
		public CategoryType CategoryID
		{
			set{ categoryID_ = value; }
			get{ return categoryID_; }
		}

		/// <summary>
		/// Property get/set for field streamPosition_
		/// </summary>
		public StreamPosition StreamLocation
		{
			// StreamPosition is a struct, so the getter returns a copy: change a local copy and
			// assign it back, since setting StreamLocation.offset directly does not compile.
			set{ streamPosition_ = value; }
			get{ return streamPosition_; }
		}
		
		#endregion

		private int fileID_;
		private CategoryType categoryID_;
		private StreamPosition streamPosition_;

	}
}
