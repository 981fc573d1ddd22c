/*
 * Counts the significant sub-items under a tree node by passing the held storage model, the node
 * and a set of meanings to the Firebird case wrapper. Started and finished notifications bracket
 * the count. Abort only sets a flag and raises the aborted notification.
 */
using Model.Data;
using Model.Data.Storage.Firebird;

namespace Model.Algorithms.Firebird
{
	public class SubNodesCountAlgorithm : Model.Algorithms.SubNodesCountAlgorithm
	{
		protected bool isAborted_;
		private StorageModel model_;

		//
		// Constructors
		//
		public SubNodesCountAlgorithm(StorageModel model)
		{
			this.model_ = model;
		}
	
		//
		// Methods
		//
		public override int Execute(TreeItem root)
		{
			return Execute(root, null);
		}

		public override int Execute(TreeItem root, Meaning[] meaning)
		{
			OnStarted();
			try
			{
				if (null == meaning)
				{
					// A null meaning set falls back to Economic and Studies.
					meaning = new Meaning[]{ Meaning.Economic, Meaning.Studies };
				}
				return FirebirdCaseWrapper.GetSignificantSubItemsCount(model_, root, meaning);
			}
			finally
			{
				// Raised even when the count throws.
				OnFinished();
			}
		}

		public void SetModel(StorageModel model)
		{
			this.model_ = model;
		}

		public override void Abort()
		{
			isAborted_ = true;
			OnAborted();
		}
	}
}
