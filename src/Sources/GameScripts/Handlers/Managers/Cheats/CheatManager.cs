using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FrimaEngine;

/// <summary>
/// The cheat menu's content: every method and field of the game marked [Cheat], by category.
/// A method cheat runs on the scene's instance of its class; a field cheat is set there.
/// </summary>
public class CheatManager : MonoSingleton<CheatManager>
{
	public class Cheat
	{
		public CheatAttribute m_Attribute;
		public MemberInfo m_Member;
	}

	private List<Cheat> m_Cheats;

	public List<Cheat> Cheats
	{
		get
		{
			if (m_Cheats == null)
			{
				const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
				m_Cheats = typeof(CheatManager).Assembly.GetTypes()
					.SelectMany(t => t.GetMembers(FLAGS))
					.SelectMany(m => m.GetCustomAttributes<CheatAttribute>().Select(a => new Cheat { m_Attribute = a, m_Member = m }))
					.ToList();
			}
			return m_Cheats;
		}
	}

	public Cheat Find(string aCategory, string aName)
	{
		return Cheats.Find(c => c.m_Attribute.m_Category == aCategory && c.m_Attribute.m_Name == aName);
	}

	/// <summary>
	/// Runs a method cheat (a method that takes a value is given aValue, or else the cheat's
	/// default), or sets a field cheat to aValue (or else the default).
	/// </summary>
	public void Run(string aCategory, string aName, object aValue = null)
	{
		Cheat cheat = Find(aCategory, aName);
		object target = null;
		MethodInfo method = cheat.m_Member as MethodInfo;
		FieldInfo field = cheat.m_Member as FieldInfo;
		bool isStatic = method != null ? method.IsStatic : field.IsStatic;
		if (!isStatic)
		{
			target = FindObjectOfType(cheat.m_Member.DeclaringType);
		}
		if (method != null)
		{
			ParameterInfo[] parameters = method.GetParameters();
			object[] arguments = parameters.Length == 0 ? new object[0] : new object[] { Convert.ChangeType(aValue ?? cheat.m_Attribute.m_DefaultValue, parameters[0].ParameterType) };
			method.Invoke(target, arguments);
		}
		else
		{
			field.SetValue(target, aValue ?? cheat.m_Attribute.m_DefaultValue);
		}
	}
}
