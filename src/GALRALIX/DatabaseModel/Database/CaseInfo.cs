/*
 * Wraps a single grid value for a case; assigning it through the property flags the shared model
 * as dirty.
 */
using GALRALIX.DatabaseModel.Database;
using GALRALIX.DatabaseModel.Xml;
using GALRALIX.DatabaseModel.Collections;



namespace GALRALIX.DatabaseModel.Database
{
	public class CaseInfo : DataEntity
	{
		#region Constructor

		public CaseInfo()
		{
		}

		#endregion

		#region Public ptoperties

		public GridValue GridValue
		{
			get
			{
				return gridValue;
			}
			set
			{
				gridValue = value;
				Common.Model.IsDirty = true;
			}
		}
		#endregion
		/// <summary>
		/// Drops the grid value without touching the dirty flag, unlike the setter.
		/// </summary>
		public void Clear()
		{
			gridValue = null;
		}
		#region Declarations

		private GridValue gridValue;

		#endregion
	}
}
