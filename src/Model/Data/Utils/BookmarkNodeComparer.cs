using System;
using System.Diagnostics;
using System.Collections.Generic;
using Model.Data.Collections;
using System.Collections;
using Model.Data.Utils;

namespace Model.Data.Utils
{
	/// <summary>
	/// Orders bookmarks by Title with string.CompareTo, which is culture-sensitive. A null Title on
	/// x throws, and the error is written to Trace before it is rethrown.
	/// </summary>
	public class BookmarkNameComparer : IComparer<Bookmark>
	{
		int IComparer<Bookmark>.Compare(Bookmark x, Bookmark y)
		{
			try
			{
				return x.Title.CompareTo(y.Title);

			}

			catch (Exception e)
			{

				Trace.WriteLine(string.Format("Error in {0} : {1}", ToString(), e.Message));
				Trace.WriteLine(e.Message);
				Trace.WriteLine(e.StackTrace);
				throw e;
			}

		}
	}

	public class BookmarkNodeNameComparer : IComparer<Bookmark>
	{
		/// <summary>
		/// Compares the values of x's and y's first property. If either has no Properties, the
		/// result is 0, so the two bookmarks count as equal.
		/// </summary>
		int IComparer<Bookmark>.Compare(Bookmark x, Bookmark y)
		{
			// Any exception is written to Trace with its message and stack trace, then rethrown to
			// the caller.
			try
			{
				int i = 0;
				int j=0;
				foreach (KeyValuePair<PropertyCell, PropertyCell> pc in x.Properties)
				{
					int k = 0;
					foreach (KeyValuePair<PropertyCell, PropertyCell> pc1 in y.Properties)
					{
						if (k == i)
						{

							return (pc.Value.ToString().CompareTo(pc1.Value.ToString()));

						}
						k++;
					}
					j++;
				}
				return 0;

			}

			catch (Exception e)
			{

				Trace.WriteLine(string.Format("Error in {0} : {1}", ToString(), e.Message));
				Trace.WriteLine(e.Message);
				Trace.WriteLine(e.StackTrace);
				throw e;
			}

		}
	}

	 public class BookmarkDescriptionComparer : IComparer<Bookmark>
	{
		int IComparer<Bookmark>.Compare(Bookmark x, Bookmark y)
		{
			// Compares the values of x's and y's second property; 0 if either has fewer. Errors
			// are logged to Trace and rethrown, as in the name comparer.
			try
			{
				int i = 0;
				foreach (KeyValuePair<PropertyCell, PropertyCell> pc in x.Properties)
				{
					int j = 0;
					foreach (KeyValuePair<PropertyCell, PropertyCell> pc1 in y.Properties)
					{
						if (i == 1 && j == 1)
						{

							return (pc.Value.ToString().CompareTo(pc1.Value.ToString()));


						}
						j++;
					}
					i++;
				}
				return 0;

			}

			catch (Exception e)
			{

				Trace.WriteLine(string.Format("Error in {0} : {1}", ToString(), e.Message));
				Trace.WriteLine(e.Message);
				Trace.WriteLine(e.StackTrace);
				throw e;
			}

		}
	}

	 public class BookmarkSelectionComparer : IComparer<Bookmark>
	{
		int IComparer<Bookmark>.Compare(Bookmark x, Bookmark y)
		{
			// Compares the values of x's and y's third property; 0 if either has fewer. Errors
			// are logged to Trace and rethrown.
			try
			{
				int i = 0;
				foreach (KeyValuePair<PropertyCell, PropertyCell> pc in x.Properties)
				{
					int j = 0;
					foreach (KeyValuePair<PropertyCell, PropertyCell> pc1 in y.Properties)
					{
						if (i == 2 && j == 2)
						{

	
							return (pc.Value.ToString().CompareTo(pc1.Value.ToString()));
						}
						j++;
					}
					i++;
				}
				return 0;

			}

			catch (Exception e)
			{

				Trace.WriteLine(string.Format("Error in {0} : {1}", ToString(), e.Message));
				Trace.WriteLine(e.Message);
				Trace.WriteLine(e.StackTrace);
				throw e;
			}

		}
	}

	   public class BookmarkCreationTimeComparer : IComparer<Bookmark>
	{
		int IComparer<Bookmark>.Compare(Bookmark x, Bookmark y)
		{
			// Compares the values of x's and y's sixth property, the added timestamp; 0 if either has
			// fewer. Errors are logged to Trace and rethrown.
			try
			{
				int i = 0;
				foreach (KeyValuePair<PropertyCell, PropertyCell> pc in x.Properties)
				{
					int j = 0;
					foreach (KeyValuePair<PropertyCell, PropertyCell> pc1 in y.Properties)
					{
						if (i == 5 && j == 5)
						{


							return (pc.Value.ToString().CompareTo(pc1.Value.ToString()));

						}
						j++;
					}
					i++;
				}
				return 0;

			}

			catch (Exception e)
			{

				Trace.WriteLine(string.Format("Error in {0} : {1}", ToString(), e.Message));
				Trace.WriteLine(e.Message);
				Trace.WriteLine(e.StackTrace);
				throw e;
			}

		}
	}

	public class BookmarkLastEditedTimeComparer : IComparer<Bookmark>
	{
		int IComparer<Bookmark>.Compare(Bookmark x, Bookmark y)
		{
			// Compares the values of x's and y's seventh property, the edited timestamp; 0 if either has
			// fewer. Errors are logged to Trace and rethrown.
			try
			{
				int i = 0;
				foreach (KeyValuePair<PropertyCell, PropertyCell> pc in x.Properties)
				{
					int j = 0;
					foreach (KeyValuePair<PropertyCell, PropertyCell> pc1 in y.Properties)
					{
						if (i == 6 && j == 6)
						{


							return (pc.Value.ToString().CompareTo(pc1.Value.ToString()));

						}
						j++;
					}
					i++;
				}
				return 0;

			}

			catch (Exception e)
			{

				Trace.WriteLine(string.Format("Error in {0} : {1}", ToString(), e.Message));
				Trace.WriteLine(e.Message);
				Trace.WriteLine(e.StackTrace);
				throw e;
			}

		}
	}
	
}
