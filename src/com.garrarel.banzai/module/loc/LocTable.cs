using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;

namespace com.garrarel.banzai.module.loc
{
	/// <summary>
	/// The strings of one language, read from its table file: { "SECTION": { "KEY": "text" } }.
	/// </summary>
	public class LocTable
	{
		private readonly Dictionary<string, Dictionary<string, string>> m_Sections;

		private LocTable(string aLanguage, Dictionary<string, Dictionary<string, string>> aSections)
		{
			m_Sections = aSections;
		}

		/// <summary>The table of a language in a folder (folder/lang.json), or null when it has none.</summary>
		public static LocTable Read(string aFolder, string aLanguage)
		{
			string path = Path.Combine(aFolder, aLanguage + ".json");
			if (!File.Exists(path))
			{
				return null;
			}
			return new LocTable(aLanguage, JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path)));
		}

		/// <summary>The table of a language in a zip archive of tables (lang.json entries), or null when it has none.</summary>
		public static LocTable ReadFromArchive(string aArchive, string aLanguage)
		{
			if (!File.Exists(aArchive))
			{
				return null;
			}
			using (ZipArchive archive = ZipFile.OpenRead(aArchive))
			{
				ZipArchiveEntry entry = archive.GetEntry(aLanguage + ".json");
				if (entry == null)
				{
					return null;
				}
				using (StreamReader reader = new StreamReader(entry.Open()))
				{
					return new LocTable(aLanguage, JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(reader.ReadToEnd()));
				}
			}
		}

		public bool TryGet(string aSection, string aKey, out string aText)
		{
			Dictionary<string, string> section;
			aText = null;
			return aSection != null && aKey != null && m_Sections.TryGetValue(aSection, out section) && section.TryGetValue(aKey, out aText);
		}
	}
}
