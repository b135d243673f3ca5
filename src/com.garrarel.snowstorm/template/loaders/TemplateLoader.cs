using System;
using System.Collections.Generic;
using System.Text.Json;
using com.garrarel.snowstorm.versioning;
using com.garrarel.snowstorm.versioning.census;

namespace com.garrarel.snowstorm.template.loaders
{
	/// <summary>
	/// Loads the template files of a census: each file is a JSON array of templates of the type
	/// its census item names; each template read goes into the template manager's cache.
	/// </summary>
	public class TemplateLoader : CensusItemLoader<Template>
	{
		private static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };

		public TemplateLoader(ushort aParallelism, bool aIgnoreErrors) : base(aParallelism, aIgnoreErrors)
		{
		}

		protected override List<Template> Read(CensusItem aItem, string aText)
		{
			Type type = TemplateAssembly.FindTemplateType(aItem.dataType);
			if (type == null)
			{
				throw new ArgumentException("no template type " + aItem.dataType);
			}
			List<Template> templates = new List<Template>();
			foreach (JsonElement element in JsonDocument.Parse(aText).RootElement.EnumerateArray())
			{
				Template template = (Template)element.Deserialize(type, s_Options);
				TemplateManager.Instance.TemplateCache.Add(template);
				templates.Add(template);
			}
			return templates;
		}
	}
}
