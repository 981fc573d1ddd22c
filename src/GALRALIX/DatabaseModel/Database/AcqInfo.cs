/*
 * Holds one node of a tree: a title, a grid value and a child collection of the same type. The
 * collection starts empty, so Nodes is never null until a caller assigns null.
 */
using System.IO.Compression;

using Foundation.Diagnostics;

using Model;

using GALRALIX.DatabaseModel.Collections;

namespace GALRALIX.DatabaseModel.Database
{
	public class AcqInfo : DataEntity
	{
		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		public GALRALIX.DatabaseModel.Database.GridValue GridValue
		{
			get { return gridValue; }
			set { gridValue = value; }
		}

		public AcqInfoCollection Nodes
		{
			get { return acqInfos; }
			set { acqInfos = value; }
		}

		private string title;
		private GridValue gridValue;
		AcqInfoCollection acqInfos = new AcqInfoCollection();

		public AcqInfo() { }
		public AcqInfo(string title)
		{
			Title = title;
		}
	}

}
