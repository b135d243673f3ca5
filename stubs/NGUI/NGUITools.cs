// Stand-in for NGUI's NGUITools, NGUIMath and RealTime: helpers for components, springs and bounds.
using UnityEngine;

public static class NGUITools
{
	// The component on the object or the closest of its parents.
	public static T FindInParents<T>(GameObject aObject) where T : Component
	{
		for (Transform t = aObject != null ? aObject.transform : null; t != null; t = t.parent)
		{
			T component = t.GetComponent<T>();
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	public static bool GetActive(GameObject aObject)
	{
		return aObject != null && aObject.activeInHierarchy;
	}

	public static T AddMissingComponent<T>(this GameObject aObject) where T : Component
	{
		T component = aObject.GetComponent<T>();
		return component != null ? component : aObject.AddComponent<T>();
	}

	// The camera that draws the layer: the enabled one of the highest depth whose culling mask holds it.
	public static Camera FindCameraForLayer(int aLayer)
	{
		Camera[] cameras = Camera.allCameras;
		for (int i = cameras.Length - 1; i >= 0; --i)
		{
			if ((cameras[i].cullingMask & (1 << aLayer)) != 0)
			{
				return cameras[i];
			}
		}
		return null;
	}
}

public static class NGUIMath
{
	// Moves from aFrom towards aTo as a spring of that strength does in aDeltaTime seconds.
	public static float SpringLerp(float aFrom, float aTo, float aStrength, float aDeltaTime)
	{
		return Mathf.Lerp(aFrom, aTo, 1f - Mathf.Exp(-aStrength * aDeltaTime));
	}

	public static Vector3 SpringLerp(Vector3 aFrom, Vector3 aTo, float aStrength, float aDeltaTime)
	{
		return Vector3.Lerp(aFrom, aTo, 1f - Mathf.Exp(-aStrength * aDeltaTime));
	}

	// Slows the velocity (in units per 1/60 s) down as a damper of that strength does in aDeltaTime
	// seconds, and returns how far it moved meanwhile.
	public static Vector2 SpringDampen(ref Vector2 aVelocity, float aStrength, float aDeltaTime)
	{
		float decay = Mathf.Exp(-aStrength * aDeltaTime);
		Vector2 offset = aStrength > 0f ? aVelocity * (60f * (1f - decay) / aStrength) : aVelocity * (60f * aDeltaTime);
		aVelocity *= decay;
		return offset;
	}

	// The bounds of the active widgets under aRoot, in aRoot's space.
	public static Bounds CalculateRelativeWidgetBounds(Transform aRoot)
	{
		UIWidget[] widgets = aRoot.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		Bounds bounds = new Bounds(aRoot.InverseTransformPoint(widgets[0].worldCorners[0]), Vector3.zero);
		foreach (UIWidget widget in widgets)
		{
			foreach (Vector3 corner in widget.worldCorners)
			{
				bounds.Encapsulate(aRoot.InverseTransformPoint(corner));
			}
		}
		return bounds;
	}
}

public static class RealTime
{
	// The frame's time, whatever the time scale.
	public static float deltaTime
	{
		get { return Time.unscaledDeltaTime; }
	}
}
