// Stand-in for NGUI's UIRoot: the top of a UI, scaled so that manualHeight pixels fill the screen's
// height (two world units, as an orthographic camera of size 1 sees).
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 1920;

	public int activeHeight
	{
		get { return manualHeight > 0 ? manualHeight : Screen.height; }
	}

	// Screen pixels to UI pixels.
	public float pixelSizeAdjustment
	{
		get { return (float)activeHeight / Screen.height; }
	}

	protected virtual void Awake()
	{
		ApplyScale();
	}

	protected virtual void Update()
	{
		ApplyScale();
	}

	private void ApplyScale()
	{
		float scale = 2f / activeHeight;
		transform.localScale = new Vector3(scale, scale, scale);
	}
}
