// Stand-in for NGUI's SpringPosition: springs its transform towards a target position each frame,
// and disables itself once there.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public bool worldSpace;
	public bool ignoreTimeScale;

	// Starts (or restarts) a spring that moves the object to aPosition.
	public static SpringPosition Begin(GameObject aObject, Vector3 aPosition, float aStrength)
	{
		SpringPosition spring = NGUITools.AddMissingComponent<SpringPosition>(aObject);
		spring.target = aPosition;
		spring.strength = aStrength;
		spring.enabled = true;
		return spring;
	}

	private void Update()
	{
		float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		Vector3 position = worldSpace ? transform.position : transform.localPosition;
		position = NGUIMath.SpringLerp(position, target, strength, delta);
		if ((position - target).sqrMagnitude < 0.0001f)
		{
			position = target;
			enabled = false;
		}
		if (worldSpace)
		{
			transform.position = position;
		}
		else
		{
			transform.localPosition = position;
		}
	}
}
