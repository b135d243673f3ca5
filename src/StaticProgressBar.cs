/*
 * Thin wrapper that lets other code set a progress bar's value directly.
 */
using FrimaEngine;
using UnityEngine;

public class StaticProgressBar : UnityBehaviour
{
	public UIProgressBar m_ProgressBar;

	public void SetValue(float value)
	{
		m_ProgressBar.value = value;
	}
}
