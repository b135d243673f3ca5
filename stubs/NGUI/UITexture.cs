// Stand-in for NGUI's UITexture and UIDrawCall: a widget that keeps its texture and material; its
// draw call holds the material instance that the widget's shader values go to.
using UnityEngine;

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Material material;
	private UIDrawCall m_DrawCall;

	public UIDrawCall drawCall
	{
		get
		{
			if (m_DrawCall == null)
			{
				m_DrawCall = new UIDrawCall();
				m_DrawCall.dynamicMaterial = material != null ? new Material(material) : new Material((Shader)null);
			}
			return m_DrawCall;
		}
	}
}

public class UIDrawCall : Object
{
	public Material dynamicMaterial;
}
