using System;
using System.Collections.Generic;
using System.Reflection;

namespace frima.common.typeregistry
{
	/// <summary>
	/// The types that data may name: each registered assembly's types, found by their name or
	/// full name.
	/// </summary>
	public static class TypeRegistry
	{
		private static readonly HashSet<Assembly> s_Assemblies = new HashSet<Assembly>();
		private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

		public static IEnumerable<Type> Types
		{
			get { return s_Types.Values; }
		}

		public static void RegisterAssembly(Assembly aAssembly)
		{
			if (!s_Assemblies.Add(aAssembly))
			{
				return;
			}
			foreach (Type type in aAssembly.GetTypes())
			{
				s_Types[type.FullName] = type;
				if (!s_Types.ContainsKey(type.Name))
				{
					s_Types[type.Name] = type;
				}
			}
		}
	}
}
