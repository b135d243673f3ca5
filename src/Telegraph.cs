/*
 * A pooled ground marker: Activate shows it in its base tint, and Deactivate flashes it to a max
 * colour, fades it to a min colour, then hides it. The fade is a coroutine started by name, so
 * Activate and OnEnterPool can stop it by the same name.
 */
using UnityEngine;
using System.Collections;
using FrimaEngine;

public class Telegraph : UnityBehaviour, IPoolableObject
{
	private const string COLOR_PROPERTY = "_TintColor";

	public Color32 m_BaseColor = new Color32 (255, 37, 0, 66);
	public Color32 m_DeactivateMaxColor;
	public Color32 m_DeactivateMinColor;
	public float m_TweenToMaxTimer = 0.05f;
	public float m_TweenToMinTimer = 0.4f;

	private float m_TweenTimer;
	private Material m_Material;

	private void Awake()
	{
		// Renderer.material gives this renderer its own material copy, so tint changes stay on
		// this marker.
		m_Material = gameObject.GetComponent<Renderer>().material;
	}

	public void Activate()
	{
		gameObject.SetActive(true);
		m_Material.SetColor(COLOR_PROPERTY, m_BaseColor);
		// Stops any running fade so it cannot hide the marker again after reactivation.
		StopCoroutine("FadeOut");
	}

	public void Deactivate()
	{
		// A coroutine cannot start on an inactive object, so a hidden marker is left as it is.
		if (gameObject.activeSelf)
		{
			StartCoroutine("FadeOut");
		}
	}

	IEnumerator FadeOut()
	{
		Color tweenColor = new Color ();

		// Fade in to max color
		m_TweenTimer = 0f;
		// The <= test runs one more frame after the timer passes the duration, so the last ratio
		// is taken past the end.
		while (m_TweenTimer <= m_TweenToMaxTimer)
		{
			m_TweenTimer += Time.deltaTime;
			float ratio = Quad.EaseOut(m_TweenTimer, 0f, 1f, m_TweenToMaxTimer);
			tweenColor = Color32.Lerp(m_BaseColor, m_DeactivateMaxColor, ratio);
			m_Material.SetColor(COLOR_PROPERTY, tweenColor);
			yield return null;
		}

		// Fade out to min color
		m_TweenTimer = 0f;
		while (m_TweenTimer <= m_TweenToMinTimer)
		{
			m_TweenTimer += Time.deltaTime;
			float ratio = Quint.EaseOut(m_TweenTimer, 0f, 1f, m_TweenToMinTimer);
			tweenColor = Color32.Lerp(m_DeactivateMaxColor, m_DeactivateMinColor, ratio);
			m_Material.SetColor(COLOR_PROPERTY, tweenColor);
			yield return null;
		}

		// Hide the object
		gameObject.SetActive(false);
	}

	public void OnEnterPool()
	{
		StopCoroutine("FadeOut");
		gameObject.SetActive(false);
	}

	public void OnExitPool()
	{
	}
}
