/*
 * Declares the four algorithms a storage model offers, each behind an abstract getter, plus
 * protected fields in which subclasses can cache the instance they build.
 */
namespace Model.Algorithms
{
	/// <summary>
	/// The algorithms of a storage model. Subclasses create each one on first access.
	/// </summary>
	public abstract class AlgorithmsCollection
	{
		#region Fields
		/// <summary>
		/// These caches start null and nothing in the base class sets them; a subclass getter fills
		/// each one on its first read.
		/// </summary>
		protected SearchItemByIdAlgorithm searchItemByIdAlgorithm_ = null;
		protected SearchContinueAcqNodesAlgorithm searchContinueAcqNodesAlgorithm_ = null;
		protected SearchCheckedNodesAlgorithm searchCheckedNodesAlgorithm_ = null;
		protected SubNodesCountAlgorithm subNodesCountAlgorithm_ = null;
		#endregion

		#region Abstract Properties
		public abstract SearchItemByIdAlgorithm SearchItemByIdAlgorithm { get; }
		public abstract SearchContinueAcqNodesAlgorithm SearchContinueAcqNodesAlgorithm { get; }
		public abstract SearchCheckedNodesAlgorithm SearchCheckedNodesAlgorithm { get; }
		public abstract SubNodesCountAlgorithm SubNodesCountAlgorithm { get; }
		#endregion
	}
}
