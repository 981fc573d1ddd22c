namespace Foundation.Diagnostics
{
	/// <summary>
	/// Writes diagnostic messages to the trace listeners, indented by the current level.
	/// </summary>
	public static class Tracer
	{
		public static void WriteLine(string message)
		{
			System.Diagnostics.Trace.WriteLine(message);
		}

		public static void WriteLine(string message, string category)
		{
			System.Diagnostics.Trace.WriteLine(message, category);
		}

		public static void Indent()
		{
			System.Diagnostics.Trace.Indent();
		}

		public static void Unindent()
		{
			System.Diagnostics.Trace.Unindent();
		}
	}
}
