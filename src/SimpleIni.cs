using System;
using System.Collections.Generic;
using System.IO;

namespace InstallUpgradeHelper
{
	/// <summary>
	/// Reads and writes Windows ini ("private profile") files: [section] headers and key=value lines,
	/// section and key names matched without regard to case.
	/// </summary>
	public static class SimpleIni
	{
		public static bool IniHasValue(string section, string key, string iniFilePath)
		{
			int sectionEnd;
			return FindKey(ReadLines(iniFilePath), section, key, out sectionEnd) >= 0;
		}

		public static string IniReadValue(string section, string key, string iniFilePath)
		{
			List<string> lines = ReadLines(iniFilePath);
			int sectionEnd;
			int index = FindKey(lines, section, key, out sectionEnd);
			return index < 0 ? String.Empty : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
		}

		public static void IniWriteValue(string section, string key, string value, string iniFilePath)
		{
			List<string> lines = ReadLines(iniFilePath);
			string entry = key + "=" + value;
			int sectionEnd;
			int index = FindKey(lines, section, key, out sectionEnd);
			if (index >= 0)
			{
				lines[index] = entry;
			}
			else if (sectionEnd >= 0)
			{
				lines.Insert(sectionEnd, entry);
			}
			else
			{
				lines.Add("[" + section + "]");
				lines.Add(entry);
			}
			File.WriteAllLines(iniFilePath, lines);
		}

		private static List<string> ReadLines(string iniFilePath)
		{
			return File.Exists(iniFilePath) ? new List<string>(File.ReadAllLines(iniFilePath)) : new List<string>();
		}

		// Returns the key's line in the section, or -1; sectionEnd is the line after the section's last
		// non-blank line, or -1 when the section isn't there.
		private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
		{
			sectionEnd = -1;
			bool inSection = false;
			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i].Trim();
				if (line.StartsWith("["))
				{
					inSection = String.Equals(line.Substring(1).TrimEnd(']').Trim(), section, StringComparison.OrdinalIgnoreCase);
				}
				else if (inSection)
				{
					int equals = line.IndexOf('=');
					if (equals >= 0 && String.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
					{
						return i;
					}
				}
				if (inSection && line.Length > 0)
				{
					sectionEnd = i + 1;
				}
			}
			return -1;
		}
	}
}
