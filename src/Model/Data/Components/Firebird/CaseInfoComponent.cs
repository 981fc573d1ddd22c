using Model.Data.Storage.Firebird;

namespace Model.Data.Components.Firebird
{
    /// <summary>
    /// Implementation for Firebird of case info component
    /// </summary>
	public class CaseInfoComponent : Model.Data.Components.CaseInfoComponent
	{
		protected StorageModel model_;
		protected CaseInfo caseInfo_;
		protected bool isDirty_;

		public CaseInfoComponent(StorageModel model)
		{
			model_ = model;
		}

		/// <summary>
		/// The case info is read from the database on first use.
		/// </summary>
		public override CaseInfo GetCaseInfo()
		{
			if (caseInfo_ == null)
			{
				Model.Data.Firebird.CaseInfo caseInfo = new Model.Data.Firebird.CaseInfo();
				FirebirdCaseWrapper.GetCaseInfo(model_, caseInfo);
				caseInfo_ = caseInfo;
			}
			return caseInfo_;
		}

		/// <summary>
		/// The case info is written on Commit.
		/// </summary>
		public override void Update(CaseInfo caseInfo)
		{
			caseInfo_ = caseInfo;
			isDirty_ = true;
			model_.IsDirty = true;
		}

		public override void Commit()
		{
			if (isDirty_)
			{
				FirebirdCaseWrapper.CommitCaseInfo(model_, caseInfo_);
				isDirty_ = false;
			}
		}

		public override void Rollback()
		{
			throw new System.NotImplementedException();
		}

		public void SetModel(StorageModel model)
		{
			model_ = model;
		}
	}
}
