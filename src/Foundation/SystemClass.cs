using System;

namespace Foundation
{
	public static class SystemClass
	{
		/// <summary>
		/// The back end has no window, so the message goes to the error output and the trace
		/// listeners, with its caption.
		/// </summary>
		public static void ShowMessageBox(string text, string caption)
		{
			Console.Error.WriteLine(caption + ": " + text);
			System.Diagnostics.Trace.WriteLine(text, caption);
		}
	}
}
