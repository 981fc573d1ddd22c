using Model.Data;

namespace Model.Algorithms
{
	/// <summary>
	/// Definition Search class action
	/// </summary>
	public abstract class SubNodesCountAlgorithm : IAlgorithm
	{
		/// <summary>
		/// Executing this algorithm
		/// </summary>
		public abstract int Execute(TreeItem root);
		/// <summary>
		/// Executing this algorithm
		/// </summary>
		public abstract int Execute(TreeItem root, Meaning[] meaning);

	}
}
