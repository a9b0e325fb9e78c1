/*
 * Parses an INI file into a dictionary of sections, each a dictionary of key/value strings.
 * Section names and keys are lowercased but values keep their case. Keys that come before any
 * header go into the section named "".
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Frets.Parsers
{
	// INI file parser
	
	class IniFile
	{
		public Dictionary<string,Dictionary<string,string>> Sections { get { return sections; } }
		
		readonly Dictionary<string, Dictionary<string, string>> sections;
		
		public IniFile(string filename)
		{
			String[] lines = File.ReadAllLines(filename);
			
			sections = new Dictionary<string, Dictionary<string, string>>();
			
			Dictionary<string, string> currentSection = new Dictionary<string, string>();
			sections.Add("", currentSection);
			
			foreach (string line in lines)
			{
				// Everything after the first semicolon is dropped, including a semicolon inside a
				// value.
				String parsableLine = line.Split(';')[0].Trim(); // Strip comments
				
				if (parsableLine == string.Empty)
					continue; // Blank Line
				
				if (parsableLine.StartsWith("[") && parsableLine.EndsWith("]"))
				{
					// Entering a new section
					string sectionName = parsableLine.Substring(1, parsableLine.Length - 2).ToLowerInvariant();
					// A repeated section header reopens the existing section, so its keys merge.
					if (!sections.TryGetValue(sectionName, out currentSection))
					{
						currentSection = new Dictionary<string, string>();
						sections.Add(sectionName, currentSection);
					}
					continue;
				}
				
				String[] keyValue = parsableLine.Split('=');
				if (keyValue.Length < 2)
					throw new InvalidDataException("Expected key/value pair.");
				
				string key = keyValue[0].Trim().ToLowerInvariant();
				// A later duplicate key replaces the earlier one.
				if (currentSection.ContainsKey(key))
					currentSection.Remove(key);
				keyValue[0] = string.Empty;
				// This rejoins everything after the first equals sign; for example "a=b=c" splits
				// to ["a","b","c"], joins to "=b=c", and yields "b=c".
				string value = string.Join("=", keyValue).Substring(1).Trim();
				currentSection.Add(key, value);
			}
		}
	}
}
