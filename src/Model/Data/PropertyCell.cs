namespace Model.Data
{
	/// <summary>
	/// A cell that holds a property name or value. It has no parent in the tree.
	/// </summary>
	public abstract class PropertyCell : Cell
	{
		public PropertyCell(DataType type)
			: base(null, type)
		{
		}
	}
}
