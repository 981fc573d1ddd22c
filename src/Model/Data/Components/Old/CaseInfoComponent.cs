using System;

using Model.Data.Storage.Old;

namespace Model.Data.Components.Old
{
    /// <summary>
    /// The old format keeps its case information as a grid of the view, not in the fields of
    /// CaseInfo, so reading, updating, committing and rolling back throw NotSupportedException.
    /// </summary>
    public class CaseInfoComponent : Model.Data.Components.CaseInfoComponent
    {
        protected StorageModel model_;

        public CaseInfoComponent(StorageModel model)
        {
            this.model_ = model;
        }

        public override CaseInfo GetCaseInfo()
        {
            throw new NotSupportedException();
        }

        public override void Update(CaseInfo caseInfo)
        {
            throw new NotSupportedException();
        }

        public override void Commit()
        {
            throw new NotSupportedException();
        }

        public override void Rollback()
        {
            throw new NotSupportedException();
        }

        public void SetModel(StorageModel model)
        {
            this.model_ = model;
        }
    }
}
