using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// Plays its MultiSprite over the frames, at a time scale that can be changed.
	/// </summary>
	public class MultiSpriteBehavior : UnityBehaviour
	{
		[SerializeField]
		private MultiSprite m_MultiSprite = new MultiSprite();

		private float m_AnimTimeScale = 1f;

		public void SetAnimTimeScale(float aTimeScale)
		{
			m_AnimTimeScale = aTimeScale;
		}

		private void Update()
		{
			m_MultiSprite.Advance(Time.deltaTime * m_AnimTimeScale);
		}
	}
}
