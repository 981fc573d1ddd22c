/*
 * Keeps a name-to-byte-array map in a Hashtable: the indexer reads, adds or replaces entries,
 * reading an unknown name gives null, and Names copies the keys in no fixed order.
 */
using System;
using System.Collections;

namespace GALRALIX.DatabaseModel.Disk
{
	public class DBObjects
	{
		private	Hashtable	 _list = new Hashtable();

		public DBObjects()
		{
		}

		public byte[] this[String name] 
		{ 
			get 
			{
				return (byte[])_list[name];
			}
			set 
			{
				_list[name] = value;
			}
		}

		public int Count
		{ 
			get
			{
				return _list.Count;
			}
		}

		public String[] Names
		{ 
			get
			{
				String[] result = new String[_list.Count];
				_list.Keys.CopyTo(result,0);
				return result;
			}
		}
	}
}
