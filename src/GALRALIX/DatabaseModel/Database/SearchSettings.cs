namespace GALRALIX.DatabaseModel.Database
{
	using System;

	/// <summary>
	/// Summary description for SearchSettings.
	/// </summary>
	public class SearchSettings : ICloneable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GALRALIX.DatabaseModel.Database.SearchSettings"/> class.
		/// </summary>
		public SearchSettings()
		{
		}

		/// <summary>
		/// Gets or sets the FileMask.
		/// </summary>
		public string FileMask
		{
			set{ fileMask_ = value; }
			get{ return fileMask_; }
		}

		/// <summary>
		/// Gets or sets the SearchTextExpression.
		/// </summary>
		public string SearchTextExpression
		{
			set{ searchTextExpression_ = value; }
			get{ return searchTextExpression_; }
		}

		/// <summary>
		/// Gets or sets the SearchHexExpression.
		/// </summary>
		public byte[] SearchHexExpression
		{
			set{ searchHexExpression_ = value; }
			get{ return searchHexExpression_; }
		}

		/// <summary>
		/// Gets or sets the SearchHexExpressionAsString.
		/// </summary>
		public string SearchHexExpressionAsString
		{
			set{ searchHexExpressionAsString_ = value; }
			get{ return searchHexExpressionAsString_; }
		}

		/// <summary>
		/// Gets or sets the ActiveCodePage.
		/// </summary>
		public string ActiveCodePage
		{
			set{ activeCodePage_ = value; }
			get{ return activeCodePage_; }
		}

		/// <summary>
		/// Gets or sets the ActiveLocale.
		/// </summary>
		public string ActiveLocale
		{
			set{ activeLocale_ = value; }
			get{ return activeLocale_; }
		}

		/// <summary>
		/// Gets or sets the SearchText.
		/// </summary>
		public bool SearchText
		{
			set{ searchText_ = value; }
			get{ return searchText_; }
		}

		/// <summary>
		/// Gets or sets the SearchHex.
		/// </summary>
		public bool SearchHex
		{
			set{ searchHex_ = value; }
			get{ return searchHex_; }
		}

		/// <summary>
		/// Gets or sets the MatchCase.
		/// </summary>
		public bool MatchCase
		{
			set{ matchCase_ = value; }
			get{ return matchCase_; }
		}

		/// <summary>
		/// Gets or sets the WholeWord.
		/// </summary>
		public bool WholeWord
		{
			set{ wholeWord_ = value; }
			get{ return wholeWord_; }
		}


		/// <summary>
		/// Gets or sets if history will be saved.
		/// </summary>
		public bool SaveHistory
		{
			set{ saveHistory_ = value; }
			get{ return saveHistory_; }
		}

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public object Clone()
		{
			SearchSettings ss = new SearchSettings();

			ss.saveHistory_ = saveHistory_;
			// string.Clone returns the same instance, which is harmless for immutable strings; a
			// string field set to null through its setter makes this line or the ones below throw.
			ss.fileMask_ = fileMask_.Clone() as string;
			ss.searchTextExpression_ = searchTextExpression_.Clone() as string;
			// Only the byte array is null-checked and truly copied, so the clone never shares it
			// with the original.
			ss.searchHexExpression_ = searchHexExpression_ != null ? searchHexExpression_.Clone() as byte[] : null;
			ss.searchHexExpressionAsString_ = searchHexExpressionAsString_.Clone() as string;
			ss.activeCodePage_ = activeCodePage_.Clone() as string;
			ss.activeLocale_ = activeLocale_.Clone() as string;
			ss.searchText_ = searchText_;
			ss.searchHex_ = searchHex_;
			ss.matchCase_ = matchCase_;
			ss.wholeWord_ = wholeWord_;
			ss.saveHistory_ = saveHistory_;
			return ss;
		}

		//default values

		private string fileMask_ = "*.*";
		
		/// <summary>
		/// String fields start empty rather than null so Clone works on a fresh instance;
		/// SearchHexExpression alone starts null.
		/// </summary>
		private string searchTextExpression_ = String.Empty;
		private byte[] searchHexExpression_;
		private string searchHexExpressionAsString_ = String.Empty;

		private string activeCodePage_ = String.Empty;
		private string activeLocale_ = String.Empty;

		private bool searchText_;
		private bool searchHex_;
		private bool matchCase_;
		private bool wholeWord_;
		/// <summary>
		/// History saving is on by default; every other flag starts false.
		/// </summary>
		private bool saveHistory_ = true;

	}
}
