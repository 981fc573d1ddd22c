/*
 * Returns non-negative random integers from one shared Random, used as IDs.
 */
using System;

namespace ExportLibrary
{
	internal class IDGenerator
	{
        private static Random rnd = new Random();
		
		public IDGenerator()
		{
		}

		public static int Next()
		{
			return rnd.Next();
		}
	}
}
