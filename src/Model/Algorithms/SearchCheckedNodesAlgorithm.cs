using System.Collections.Generic;

using Model.Data;
using Model.Data.Storage;
using Model.Data.Storage.Factory;

namespace Model.Algorithms
{
	/// <summary>
	/// Definition Search class action
	/// </summary>
	public abstract class SearchCheckedNodesAlgorithm : IAlgorithm
	{
		/// <summary>
		/// Executing this algorithm
		/// </summary>
		public abstract List<TreeItem> Search(TreeItem root);
	}
}
