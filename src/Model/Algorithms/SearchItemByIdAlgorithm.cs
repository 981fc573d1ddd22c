using Model.Data;
using Model.Data.Utils;


namespace Model.Algorithms
{
	/// <summary>
	/// This class implements function for searching TreeItem by item's ID.
	/// </summary>
	public abstract class SearchItemByIdAlgorithm : IAlgorithm
	{
		#region IAlgorithm Members
		/// <summary>
		/// Only Search is declared here. Abort and the events come from IAlgorithm.
		/// </summary>
		public abstract TreeItem Search(TreeItem root, int id);
		#endregion IAlgorithm Members
	}
}
