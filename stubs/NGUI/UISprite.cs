// Stand-in for NGUI's UISprite and UIAtlas: a widget that keeps the name of its sprite, its atlas
// and how much of it is filled.
using UnityEngine;

public class UISprite : UIWidget
{
	public string spriteName;
	public bool invert;
	[SerializeField] private float m_FillAmount = 1f;
	[SerializeField] private UIAtlas m_Atlas;

	public float fillAmount
	{
		get { return m_FillAmount; }
		set { m_FillAmount = Mathf.Clamp01(value); }
	}

	// The atlas the sprite is taken from (an unnamed one until one is given).
	public UIAtlas m_RdataAtlas
	{
		get
		{
			if (m_Atlas == null)
			{
				m_Atlas = ScriptableObject.CreateInstance<UIAtlas>();
			}
			return m_Atlas;
		}
		set { m_Atlas = value; }
	}

	// Takes the sprite from the atlas of that name.
	public void ChangeAtlas(string aAtlasName)
	{
		m_Atlas = ScriptableObject.CreateInstance<UIAtlas>();
		m_Atlas.name = aAtlasName;
	}

	// Nothing is drawn: the sprite's state is all there is to refresh.
	public void SetDirty()
	{
	}
}

// An atlas of sprites, known by its name.
public class UIAtlas : ScriptableObject
{
}
