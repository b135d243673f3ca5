using com.garrarel.banzai.module.loc;

namespace frima.localization.driver
{
	/// <summary>
	/// The strings of the current language and of the fallback language, read from the
	/// localization folder; a string missing in the current language is taken from the fallback.
	/// </summary>
	public class LocalizationDriver
	{
		public const string FALLBACK_LANGUAGE = "en";

		private LocTable m_Current;
		private LocTable m_Fallback;

		public bool LanguageChangeInProgress { get; private set; }

		public string Language { get; private set; }

		public bool HasStrings
		{
			get { return m_Current != null || m_Fallback != null; }
		}

		public void ChangeLanguage(string aFolder, string aLanguage)
		{
			LanguageChangeInProgress = true;
			try
			{
				Language = aLanguage;
				m_Fallback = LocTable.Read(aFolder, FALLBACK_LANGUAGE);
				m_Current = aLanguage == FALLBACK_LANGUAGE ? m_Fallback : LocTable.Read(aFolder, aLanguage);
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
