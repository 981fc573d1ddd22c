/*
 * Link2 version of the algorithms collection. Reading any of its four algorithm properties throws
 * NotImplementedException, so callers must not ask this storage type for them. SetModel only keeps
 * the given storage model in a private field.
 */
namespace Model.Algorithms.Link2
{
	using Model;
	using System;

	public class AlgorithmsCollection : Model.Algorithms.AlgorithmsCollection
	{
		private Data.Storage.Link2.StorageModel model_;

		// Properties
		public override SearchItemByIdAlgorithm SearchItemByIdAlgorithm
		{
			// Any read of this property throws, and the same holds for the other three overrides
			// below.
			get { throw new NotImplementedException(); }
		}

		public override SearchContinueAcqNodesAlgorithm SearchContinueAcqNodesAlgorithm
		{
			get { throw new NotImplementedException(); }
		}

		public override SearchCheckedNodesAlgorithm SearchCheckedNodesAlgorithm
		{
			get { throw new NotImplementedException(); }
		}

		public override SubNodesCountAlgorithm SubNodesCountAlgorithm
		{
			get { throw new NotImplementedException(); }
		}

		public void SetModel(Data.Storage.Link2.StorageModel model)
		{
			this.model_ = model;
		}
	}
}
