/*
 * Points at an asset under a Resources folder by path and name, optionally with a type name. The
 * GUID constructor looks the GUID up in a table that is read once from Resources and shared by
 * every instance. Load asks Resources for FullPath each time it is called.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// A reference to an asset of the Resources folders, by its path and name, or by its GUID
	/// (the GUID table, Resources/RData/Guids, gives the path of each GUID the game names).
	/// target loads the asset.
	/// </summary>
	[Serializable]
	public class RData
	{
		private const string GUID_TABLE = "RData/Guids";

		/// <summary>
		/// Filled on the first access of Guids; it is an empty dictionary when the table asset is
		/// missing.
		/// </summary>
		private static Dictionary<string, string> s_Guids;

		[SerializeField]
		private string m_Path = string.Empty;
		[SerializeField]
		private string m_Name = string.Empty;
		[SerializeField]
		private string m_Type;

		public RData()
		{
		}

		public RData(string aGuid)
		{
			string fullPath;
			if (Guids.TryGetValue(aGuid, out fullPath))
			{
				// For example, "UI/Menus/Title" gives path "UI/Menus" and name "Title"; without a
				// slash, split is -1, so the path stays empty and the name is the whole string.
				int split = fullPath.LastIndexOf('/');
				m_Path = split < 0 ? string.Empty : fullPath.Substring(0, split);
				m_Name = fullPath.Substring(split + 1);
			}
			else
			{
				Debug.LogError("RData: no asset has the GUID " + aGuid);
			}
		}

		public RData(string aPath, string aName, Type aType)
		{
			m_Path = aPath ?? string.Empty;
			m_Name = aName ?? string.Empty;
			m_Type = aType != null ? aType.FullName : null;
		}

		private static Dictionary<string, string> Guids
		{
			get
			{
				if (s_Guids == null)
				{
					TextAsset table = Resources.Load<TextAsset>(GUID_TABLE);
					s_Guids = table != null ? JsonSerializer.Deserialize<Dictionary<string, string>>(table.text) : new Dictionary<string, string>();
				}
				return s_Guids;
			}
		}

		public string path
		{
			get { return m_Path; }
		}

		public string name
		{
			get { return m_Name; }
		}

		public Type type
		{
			// With no stored type name, any UnityEngine.Object matches.
			get { return string.IsNullOrEmpty(m_Type) ? typeof(UnityEngine.Object) : Resources.FindType(m_Type); }
		}

		public string FullPath
		{
			get { return string.IsNullOrEmpty(m_Path) ? m_Name : m_Path + "/" + m_Name; }
		}

		/// <summary>The asset, loaded on first use.</summary>
		public UnityEngine.Object target
		{
			get { return Load(); }
		}

		public UnityEngine.Object Load()
		{
			UnityEngine.Object asset = Resources.Load(FullPath, type);
			if (asset == null)
			{
				Debug.LogError("RData: no asset at Resources/" + FullPath);
			}
			return asset;
		}

		public static bool IsNullOrEmpty(RData aData)
		{
			return aData == null || string.IsNullOrEmpty(aData.m_Name);
		}

		/// <summary>
		/// Two references are equal when their full paths match, whatever their stored types;
		/// GetHashCode uses the same string, so the two agree.
		/// </summary>
		public override bool Equals(object aOther)
		{
			RData other = aOther as RData;
			return other != null && other.FullPath == FullPath;
		}

		public override int GetHashCode()
		{
			return FullPath.GetHashCode();
		}

		public override string ToString()
		{
			return FullPath;
		}
	}
}
