// Stand-in for Apache FOP's org.apache.fop.apps.FOPException (IKVM-compiled FOP).
using System;

namespace org.apache.fop.apps
{
	public class FOPException : Exception
	{
		public FOPException(string message) : base(message)
		{}
	}
}
