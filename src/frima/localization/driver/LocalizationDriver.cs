using System.IO;
using com.garrarel.banzai.module.loc;

namespace frima.localization.driver
{
	/// <summary>
	/// The strings of the current language and of the fallback language, read from the
	/// localization folder, or from the in-build archive of tables while the folder has none;
	/// a string missing in the current language is taken from the fallback.
	/// </summary>
	public class LocalizationDriver
	{
		public const string FALLBACK_LANGUAGE = "en";

		private LocTable m_Current;
		private LocTable m_Fallback;

		public bool LanguageChangeInProgress { get; private set; }

		public string Language { get; private set; }

		public void ChangeLanguage(string aFolder, string aArchive, string aLanguage)
		{
			LanguageChangeInProgress = true;
			try
			{
				Language = aLanguage;
				bool inBuild = !Directory.Exists(aFolder);
				m_Fallback = inBuild ? LocTable.ReadFromArchive(aArchive, FALLBACK_LANGUAGE) : LocTable.Read(aFolder, FALLBACK_LANGUAGE);
				m_Current = aLanguage == FALLBACK_LANGUAGE ? m_Fallback : inBuild ? LocTable.ReadFromArchive(aArchive, aLanguage) : LocTable.Read(aFolder, aLanguage);
			}
			finally
			{
				LanguageChangeInProgress = false;
			}
		}

		public bool TryGetString(string aSection, string aKey, out string aText)
		{
			aText = null;
			return (m_Current != null && m_Current.TryGet(aSection, aKey, out aText))
				|| (m_Fallback != null && m_Fallback.TryGet(aSection, aKey, out aText));
		}
	}
}
