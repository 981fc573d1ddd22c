using System;
using System.Xml.Serialization;

namespace GALRALIX.DatabaseModel.Xml
{
	/// <summary>
	/// Reads back the XML documents of the case (view, nodes, types, grids, sorter).
	/// </summary>
	public class Serializer : XmlSerializer
	{
		public Serializer(Type type) : base(type)
		{
		}
	}
}
