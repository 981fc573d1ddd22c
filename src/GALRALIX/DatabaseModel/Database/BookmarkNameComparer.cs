/*
 * Orders two bookmarks by their Title, using the Title's own CompareTo rather than any grid row.
 */
namespace GALRALIX.DatabaseModel.Database
{
	using System;
	using System.Diagnostics;
	using System.Collections.Generic;

	/// <summary>
	/// Implements IComparer for a <see cref="Bookmark" /> by name
	/// </summary>
	public class BookmarkNameComparer :
		IComparer<Bookmark>
	{
		#region IComparer Methods

		int IComparer<Bookmark>.Compare(Bookmark x, Bookmark y)
		{
			try
			{
				return x.Title.CompareTo(y.Title);
			}
			catch(Exception ex)
			{
				// Any failure, such as a null bookmark or a null Title on x, is traced with this
				// comparer's name, message and stack, then rethrown.
				Trace.WriteLine(String.Format("Error in {0} : {1}", ToString(), ex.Message));
				Trace.WriteLine(ex.Message);
				Trace.WriteLine(ex.StackTrace);
				throw ex;
			}
		}

		#endregion
	}
}
