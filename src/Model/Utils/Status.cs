/*
 * A status record of type, result, action and advice, laid out for native interop. Its strings are
 * Unicode, each marshalled as an inline buffer of 1024 characters.
 */
using System;
using System.Runtime.InteropServices;

namespace Model.Utils
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct Status
	{
		public Status(StatusType type, string result, string action, string advice)
		{
			this.Type = type;
			this.Result = result;
			this.Action = action;
			this.Advice = advice;
		}

		public enum StatusType
		{
			/// <summary>
			/// Failed is 0, so a default Status reads as Failed.
			/// </summary>
			Failed = 0,
			Abort,
			Fatal,
			Terminate
		}
		public StatusType Type;

		[MarshalAs(UnmanagedType.ByValTStr , SizeConst=1024) ]
		public string Result;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
		public string Action;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
		public string Advice;
	}

}
