namespace Model.Data
{
	/// <summary>
	/// Item counts of a tree node.
	/// </summary>
	public class Counters
	{
		private int items_ = 0;
		private int privateItems_ = 0;

		public int Items
		{
			get { return items_; }
			set { items_ = value; }
		}

		public int PrivateItems
		{
			get { return privateItems_; }
			set { privateItems_ = value; }
		}
	}
}
