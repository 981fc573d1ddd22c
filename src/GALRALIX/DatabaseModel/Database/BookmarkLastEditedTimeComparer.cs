/*
 * Orders two bookmarks by the Link of the second value in the fifth row of their grids, so the
 * result is whatever that Link's own CompareTo returns.
 */
namespace GALRALIX.DatabaseModel.Database
{
	using System;
	using System.Diagnostics;
	using System.Collections.Generic;

	/// <summary>
	/// Implements IComparer for a <see cref="Bookmark" /> by last edited time
	/// </summary>
	public class BookmarkLastEditedTimeComparer :
		IComparer<Bookmark>
	{
		#region IComparer Methods

		int IComparer<Bookmark>.Compare(Bookmark x, Bookmark y)
		{
			try
			{
				return x.GridValue.Rows[4].Values[1].Link.CompareTo(y.GridValue.Rows[4].Values[1].Link);
			}
			catch(Exception ex)
			{
				// Any failure, such as a null bookmark or a grid holding fewer than five rows, is
				// traced with this comparer's name, message and stack, then rethrown.
				Trace.WriteLine(String.Format("Error in {0} : {1}", ToString(), ex.Message));
				Trace.WriteLine(ex.Message);
				Trace.WriteLine(ex.StackTrace);
				throw ex;
			}
		}

		#endregion
	}
}
