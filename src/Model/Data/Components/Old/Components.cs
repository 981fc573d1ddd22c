/*
 * Creates each component on first access over the StorageModel held in model_, and forgets all
 * four when that model raises DatabaseCleared, so the next access builds fresh ones. The getters
 * pass model_ to each new component, and model_ is still null before SetModel is called. SetModel
 * then hands the model to the three components that take one, creating them first if needed.
 */
using System.Resources;

using Model.Data.Storage.Old;

namespace Model.Data.Components.Old
{
	public class Components : Model.Data.Components.Components
	{
		StorageModel model_;

		public override Model.Data.Components.AttachmentsComponent Attachments
		{
			get
			{
				if( attachments_ == null )
				{
					attachments_ = new AttachmentsComponent( model_ );
				}
				return attachments_;
			}
		}

		public override Model.Data.Components.BookmarksComponent Bookmarks
		{
			get
			{
				if( bookmarks_ == null )
				{
					bookmarks_ = new BookmarksComponent( model_ );
				}
				return bookmarks_;
			}
		}

		public override Model.Data.Components.CaseInfoComponent CaseInfo
		{
			get
			{
				if( caseInfo_ == null )
				{
					caseInfo_ = new CaseInfoComponent( model_ );
				}
				return caseInfo_;
			}
		}

		public override Model.Data.Components.SorterComponent Sorter
		{
			get
			{
				if( sorter_ == null )
				{
					sorter_ = new SorterComponent();
				}
				return sorter_;
			}
		}

		public void SetModel( StorageModel model )
		{
			// The handler is added only when the model changes, so it is subscribed once per model.
			if( model_ != model )
				model.DatabaseCleared += new Model.Data.Storage.IStorageModel.DatabaseCleareEventHandler( Model_DatabaseCleared );
			model_ = model;

            (Attachments as AttachmentsComponent).SetModel( model_ );
            (Bookmarks as BookmarksComponent).SetModel( model_ );
            (CaseInfo as CaseInfoComponent).SetModel( model_ );
		}

		/// <summary>
		/// Each getter builds a new component over the current model_ on its next use.
		/// </summary>
		private void Model_DatabaseCleared()
		{
			bookmarks_ = null;
			attachments_ = null;
			caseInfo_ = null;
			sorter_ = null;
		}

		/// <summary>
		/// The CaseInfo getter runs before its argument is evaluated, so caseInfo_ already exists
		/// when GetCaseInfo is called on it.
		/// </summary>
		public void Commit()
		{
			Bookmarks.Commit();
			(CaseInfo as CaseInfoComponent).Update( caseInfo_.GetCaseInfo() );
		}
	}
}
