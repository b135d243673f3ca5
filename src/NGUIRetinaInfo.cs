/// <summary>
/// One resolution of the retina settings: its name, its ratio to the reference resolution, the
/// size its art was exported for, and the screen heights it serves.
/// </summary>
[System.Serializable]
public class NGUIRetinaInfo
{
	public string m_ResolutionName;
	public float m_RetinaRatio;
	public int m_SizeExportRef;
	/// <summary>
	/// m_MinHeight and m_MaxHeight are inclusive limits on the screen size: its height in
	/// landscape, its width otherwise.
	/// </summary>
	public int m_MinHeight;
	public int m_MaxHeight;

	public NGUIRetinaInfo()
	{
	}

	public NGUIRetinaInfo(string aResolutionName, float aRetinaRatio, int aSizeExportRef, int aMinHeight, int aMaxHeight)
	{
		m_ResolutionName = aResolutionName;
		m_RetinaRatio = aRetinaRatio;
		m_SizeExportRef = aSizeExportRef;
		m_MinHeight = aMinHeight;
		m_MaxHeight = aMaxHeight;
	}
}
