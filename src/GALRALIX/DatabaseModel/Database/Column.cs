/*
 * Column is a titled DataEntity that belongs to a Node and can be cloned. Clone copies the shared
 * DataEntity state first and then the title, and ToString shows the title.
 */
using System;

using GALRALIX.DatabaseModel.Database;

namespace GALRALIX.DatabaseModel.Database
{
	public class Column : DataEntity, ICloneable
	{
		string title = null;

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
			}
		}

		/// <summary>
		/// This hides the base member and casts the stored parent to Node, so it throws if the
		/// parent is some other kind of entity.
		/// </summary>
		new public Node Node
		{
			get
			{
				return (Node)parent;
			}
		}

		public Column()
		{
		}

		internal Column(string title) 
		{
			this.title = title;
		}

		/// <summary>
		/// As an event handler, it passes this column to the sender's EqualsValue, so the sender
		/// must be a Column.
		/// </summary>
		public void ColumnChanged(object sender, EventArgs e)
		{
			((Column)sender).EqualsValue(this);
		}

		public override string ToString()
		{
			return Title;
		}

		protected void CopyTo(ref Column col)
		{
			col.title = title;
		}

		#region ICloneable Members

		public override object Clone()
		{
			Column newValue = new Column();
			//можно только в такой форме!!!
			GALRALIX.DatabaseModel.Database.DataEntity temp = newValue;
			// A ref argument must be exactly the parameter's type, so the clone goes through a
			// DataEntity-typed variable before the base copy.
			base.CopyTo(ref temp);
			// The title is copied after the base state.
			this.CopyTo(ref newValue);

			return newValue;
		}

		#endregion
	}
}
