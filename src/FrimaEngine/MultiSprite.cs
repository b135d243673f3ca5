using System;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// A sprite sheet animation drawn with one material: the sheet holds m_Columns x m_Rows
	/// frames, played at m_FramesPerSecond by moving the material's texture offset.
	/// </summary>
	[Serializable]
	public class MultiSprite
	{
		public Material m_Material;
		public int m_Columns = 1;
		public int m_Rows = 1;
		public float m_FramesPerSecond = 30f;
		public bool m_Loop = true;

		private float m_Time;

		public int CurrentFrame { get; private set; }

		public int FrameCount
		{
			get { return Mathf.Max(1, m_Columns * m_Rows); }
		}

		public Material GetMaterial()
		{
			if (m_Material == null)
			{
				m_Material = new Material((Shader)null);
			}
			return m_Material;
		}

		public void Advance(float aDeltaTime)
		{
			m_Time += aDeltaTime;
			int frame = Mathf.FloorToInt(m_Time * m_FramesPerSecond);
			CurrentFrame = m_Loop ? frame % FrameCount : Mathf.Min(frame, FrameCount - 1);
			int columns = Mathf.Max(1, m_Columns);
			GetMaterial().mainTextureOffset = new Vector2((CurrentFrame % columns) / (float)columns, 1f - (CurrentFrame / columns + 1) / (float)Mathf.Max(1, m_Rows));
		}
	}
}
