using UnityEngine;

/// <summary>
/// A config asset that the upgrade screen lists: its curve and the localized name, description and icon it shows.
/// </summary>
public abstract class BaseConfig : ScriptableObject
{
	public ECurveId m_CurveId;
	public LocSection m_LocSection;
	/// <summary>
	/// Keys looked up in m_LocSection for the shown name and description.
	/// </summary>
	public string m_NameId;
	public string m_DescriptionId;
	public string m_UIIconName;
}
