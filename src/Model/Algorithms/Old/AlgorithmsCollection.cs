/*
 * Lazily builds the old-storage algorithms and keeps them bound to the model that SetModel last
 * stored. The model is pushed into the cached instance on every property read, not only at
 * creation. So a SetModel call made later reaches an already cached algorithm the next time its
 * property is read.
 */
namespace Model.Algorithms.Old
{
	using System;
	using Model.Data.Storage.Old;

	/// <summary>
	/// The algorithms of the old storage model. Each is created once and given the current model
	/// on every get; searching for checked nodes is not supported.
	/// </summary>
	public class AlgorithmsCollection : Algorithms.AlgorithmsCollection
	{
		/// <summary>
		/// Null until SetModel runs; a getter read before then passes null to the algorithm.
		/// </summary>
		private StorageModel model_;

		public override Algorithms.SearchItemByIdAlgorithm SearchItemByIdAlgorithm
		{
			get
			{
				// The cast assumes the field holds the Old type, which is the only type this
				// getter creates.
				if (searchItemByIdAlgorithm_ == null)
					searchItemByIdAlgorithm_ = new SearchItemByIdAlgorithm();
				(searchItemByIdAlgorithm_ as SearchItemByIdAlgorithm).SetModel(model_);
				return searchItemByIdAlgorithm_;
			}
		}

		public override Algorithms.SearchContinueAcqNodesAlgorithm SearchContinueAcqNodesAlgorithm
		{
			get
			{
				if (searchContinueAcqNodesAlgorithm_ == null)
					searchContinueAcqNodesAlgorithm_ = new SearchContinueAcqNodesAlgorithm();
				(searchContinueAcqNodesAlgorithm_ as SearchContinueAcqNodesAlgorithm).SetModel(model_);
				return searchContinueAcqNodesAlgorithm_;
			}
		}

		public override Algorithms.SearchCheckedNodesAlgorithm SearchCheckedNodesAlgorithm
		{
			// Throws on every read, so callers must not ask the old model for checked nodes.
			get { throw new NotSupportedException(); }
		}

		public override Algorithms.SubNodesCountAlgorithm SubNodesCountAlgorithm
		{
			get
			{
				if (subNodesCountAlgorithm_ == null)
					subNodesCountAlgorithm_ = new SubNodesCountAlgorithm();
				(subNodesCountAlgorithm_ as SubNodesCountAlgorithm).SetModel(model_);
				return subNodesCountAlgorithm_;
			}
		}

		/// <summary>
		/// Only stores the reference; cached algorithms receive it on their next property read.
		/// </summary>
		public void SetModel(StorageModel model)
		{
			model_ = model;
		}
	}
}
