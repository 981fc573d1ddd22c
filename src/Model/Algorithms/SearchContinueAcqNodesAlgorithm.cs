using System.Collections.Generic;

using Model.Data;

namespace Model.Algorithms
{
	/// <summary>
	/// Finds the nodes whose acquisition can be continued.
	/// </summary>
	public abstract class SearchContinueAcqNodesAlgorithm : IAlgorithm
	{
		/// <summary>
		/// Executing this algorithm
		/// </summary>
		public abstract List<TreeItem> Search(TreeItem root);
		/// <summary>
		/// Number of such nodes under root
		/// </summary>
		public abstract int Count(TreeItem root);
	}
}
