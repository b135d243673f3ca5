using System;
using System.Collections.Generic;
using frima.common.typeregistry;

namespace com.garrarel.snowstorm.template
{
	/// <summary>
	/// The template types that the census may name: every Template type of the registered
	/// assemblies, found by name once Initialize has collected them.
	/// </summary>
	public static class TemplateAssembly
	{
		private static readonly Dictionary<string, Type> s_TemplateTypes = new Dictionary<string, Type>();

		public static void Initialize()
		{
			TypeRegistry.RegisterAssembly(typeof(Template).Assembly);
			s_TemplateTypes.Clear();
			foreach (Type type in TypeRegistry.Types)
			{
				if (typeof(Template).IsAssignableFrom(type) && !type.IsAbstract)
				{
					s_TemplateTypes[type.Name] = type;
					s_TemplateTypes[type.FullName] = type;
				}
			}
		}

		public static Type FindTemplateType(string aName)
		{
			Type type;
			return aName != null && s_TemplateTypes.TryGetValue(aName, out type) ? type : null;
		}
	}
}
