using frima.common.patterns;

namespace com.garrarel.snowstorm.template
{
	/// <summary>
	/// Access to the loaded templates by Id or by type.
	/// </summary>
	public class TemplateManager
	{
		private readonly TemplateCache m_TemplateCache = new TemplateCache();

		public static TemplateManager Instance
		{
			get { return Singleton<TemplateManager>.Instance; }
		}

		public TemplateCache TemplateCache
		{
			get { return m_TemplateCache; }
		}

		public Template GetTemplate(string aId)
		{
			return m_TemplateCache.Get(aId);
		}

		public T GetTemplate<T>(string aId) where T : Template
		{
			return m_TemplateCache.Get(aId) as T;
		}
	}
}
