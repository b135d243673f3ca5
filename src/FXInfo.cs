using System;
using FrimaEngine;

/// <summary>
/// An FX: its prefab, and how many of it may play at once in low and high quality.
/// </summary>
[Serializable]
public class FXInfo
{
	public RData m_FXRData;
	/// <summary>
	/// m_MinCount caps live instances in low quality. m_MaxCount caps them in high quality and
	/// sizes the pool.
	/// </summary>
	public int m_MinCount = 5;
	public int m_MaxCount = 10;
}
