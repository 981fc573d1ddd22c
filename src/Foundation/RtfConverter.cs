using System;
using System.Collections.Generic;
using System.Text;

namespace Foundation
{
	/// <summary>
	/// Text of RTF documents.
	/// </summary>
	public static class RtfConverter
	{
		// Groups that hold no document text.
		private static readonly string[] destinations_ = { "fonttbl", "colortbl", "stylesheet", "info", "pict",
			"object", "header", "footer", "listtable", "listoverridetable", "generator", "themedata" };

		/// <summary>
		/// The plain text of an RTF document: paragraphs and line breaks become "\n", tabs "\t",
		/// \'hh and \uN escapes their characters; font tables and other such groups are left out.
		/// </summary>
		public static string GetTextFromRTF(string rtf)
		{
			StringBuilder text = new StringBuilder();
			Stack<bool> groups = new Stack<bool>();
			bool ignore = false;
			int uc = 1, toSkip = 0;

			for (int i = 0; i < rtf.Length; i++)
			{
				char c = rtf[i];
				string append = null;

				if (c == '{')
					groups.Push(ignore);
				else if (c == '}')
					ignore = groups.Count > 0 && groups.Pop();
				else if (c == '\r' || c == '\n' || c == '\0')
					continue;
				else if (c != '\\')
					append = c.ToString();
				else if (++i < rtf.Length)
				{
					c = rtf[i];
					if (c == '\\' || c == '{' || c == '}')
						append = c.ToString();
					else if (c == '*')
						ignore = true;
					else if (c == '~')
						append = "\u00A0";
					else if (c == '\'' && i + 2 < rtf.Length)
					{
						append = ((char)Convert.ToInt32(rtf.Substring(i + 1, 2), 16)).ToString();
						i += 2;
					}
					else if (c == '\r' || c == '\n')
						append = "\n";
					else if (char.IsLetter(c))
					{
						int start = i;
						while (i < rtf.Length && char.IsLetter(rtf[i]))
							i++;
						string word = rtf.Substring(start, i - start);
						int paramStart = i;
						if (i < rtf.Length && rtf[i] == '-')
							i++;
						while (i < rtf.Length && char.IsDigit(rtf[i]))
							i++;
						int param = 0;
						bool hasParam = int.TryParse(rtf.Substring(paramStart, i - paramStart), out param);
						// One space ends a control word and belongs to it.
						if (i >= rtf.Length || rtf[i] != ' ')
							i--;

						if (word == "par" || word == "line")
							append = "\n";
						else if (word == "tab")
							append = "\t";
						else if (word == "uc" && hasParam)
							uc = param;
						else if (word == "u" && hasParam)
						{
							if (!ignore)
								text.Append((char)(param < 0 ? param + 65536 : param));
							toSkip = uc;
						}
						else if (Array.IndexOf(destinations_, word) >= 0)
							ignore = true;
					}
				}

				if (append != null && !ignore)
				{
					if (toSkip > 0)
						toSkip--;
					else
						text.Append(append);
				}
			}
			return text.ToString();
		}

		/// <summary>
		/// Makes the text a whole RTF document: plain text is wrapped in one (with \, { and }
		/// escaped and line breaks as \par), and missing closing braces are added.
		/// </summary>
		public static string FixRTFText(string rtf)
		{
			string trimmed = rtf.TrimEnd('\0');
			if (!trimmed.StartsWith("{\\rtf"))
				return "{\\rtf1 " + trimmed.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}")
					.Replace("\r\n", "\n").Replace("\n", "\\par\n") + "}";

			int depth = 0;
			for (int i = 0; i < trimmed.Length; i++)
			{
				if (trimmed[i] == '\\')
					i++;
				else if (trimmed[i] == '{')
					depth++;
				else if (trimmed[i] == '}')
					depth--;
			}
			return trimmed + new string('}', Math.Max(depth, 0));
		}
	}
}
