using System.Collections.Generic;

namespace com.garrarel.snowstorm.template
{
	/// <summary>
	/// The loaded templates, by Id and in loading order; a template loaded again replaces the
	/// one of the same Id.
	/// </summary>
	public class TemplateCache
	{
		private readonly Dictionary<string, Template> m_ById = new Dictionary<string, Template>();
		private readonly List<Template> m_All = new List<Template>();

		public void Add(Template aTemplate)
		{
			Template previous;
			if (m_ById.TryGetValue(aTemplate.Id, out previous))
			{
				m_All.Remove(previous);
			}
			m_ById[aTemplate.Id] = aTemplate;
			m_All.Add(aTemplate);
		}

		public Template Get(string aId)
		{
			Template template;
			return aId != null && m_ById.TryGetValue(aId, out template) ? template : null;
		}

		public List<T> GetByType<T>() where T : Template
		{
			List<T> result = new List<T>();
			foreach (Template template in m_All)
			{
				T typed = template as T;
				if (typed != null)
				{
					result.Add(typed);
				}
			}
			return result;
		}
	}
}
