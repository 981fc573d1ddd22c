/*
 * Orders two bookmarks by the Link of the second value in the first row of their grids, so the
 * result is whatever that Link's own CompareTo returns.
 */
namespace GALRALIX.DatabaseModel.Database
{
	using System;
	using System.Diagnostics;
	using System.Collections.Generic;

	/// <summary>
	/// Implements IComparer for a <see cref="Bookmark" /> by node name
	/// </summary>
	public class BookmarkNodeNameComparer :
		IComparer<Bookmark>
	{
		#region IComparer Methods

		int IComparer<Bookmark>.Compare(Bookmark x, Bookmark y)
		{
			try
			{
				return x.GridValue.Rows[0].Values[1].Link.CompareTo(y.GridValue.Rows[0].Values[1].Link);
			}
			catch(Exception ex)
			{
				// Any failure, such as a null bookmark or an empty grid or row, is traced with
				// this comparer's name, message and stack, then rethrown.
				Trace.WriteLine(String.Format("Error in {0} : {1}", ToString(), ex.Message));
				Trace.WriteLine(ex.Message);
				Trace.WriteLine(ex.StackTrace);
				throw ex;
			}
		}

		#endregion
	}
}
