/// <summary>
/// A localized string named by its section and its id.
/// </summary>
[System.Serializable]
public class LocalizationPair
{
	/// <summary>
	/// Stored as the enum's integer, so reordering LocSection changes the section a saved pair
	/// names.
	/// </summary>
	public LocSection section;
	public string id;
}
