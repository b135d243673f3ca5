/// <summary>
/// A localized string that a config names: its section and key.
/// </summary>
[System.Serializable]
public class LocalizationPair
{
	public LocSection section;
	public string id;
}
