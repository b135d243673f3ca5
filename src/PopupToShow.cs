/*
 * Provides two ways to put a MobsPopup on screen, each passing the shown popup to aOnDone.
 * ActivatedPopup reuses an existing popup object and marks it to hide when closed. CreatedPopup
 * asks ScreenManagerMobs to build a new screen from m_RData and marks it to be destroyed when
 * closed. Both constructors read the "Popup" layer from the ScreenManager singleton, so that
 * singleton must exist when they are constructed.
 */
using UnityEngine;

using System;

public abstract class PopupToShow
{
	public Action<FrimaEngine.UIScreen> m_PopupReadyCallback;
	public FrimaEngine.ScreenManager.Layer m_TargetLayer;

	public abstract void CreatePopup(FrimaEngine.ScreenManager.Layer aLayer, Action<MobsPopup> aOnDone);
}

public class ActivatedPopup : PopupToShow
{
	public MobsPopup m_Screen;
	public object m_Info;

	public ActivatedPopup()
	{
		m_TargetLayer = FrimaEngine.ScreenManager.Instance.GetLayerByName("Popup");
	}

	public override void CreatePopup(FrimaEngine.ScreenManager.Layer aLayer, Action<MobsPopup> aOnDone)
	{
		// The object is activated before ShowPopup so the popup is live when it fills itself.
		// aOnDone runs right away, on the same call.
		m_Screen.gameObject.SetActive(true);
		m_Screen.m_HideMethod = HideMethod.HIDE;
		m_Screen.ShowPopup(m_Info);

		aOnDone.Invoke(m_Screen);
	}
}

public class CreatedPopup : PopupToShow
{
	public FrimaEngine.RData m_RData;
	public object m_InitObjects;

	public CreatedPopup()
	{
		m_TargetLayer = FrimaEngine.ScreenManager.Instance.GetLayerByName("Popup");
	}

	/// <summary>
	/// Creation is asynchronous: aOnDone runs only inside the ShowScreen callback, once the screen
	/// exists on aLayer.
	/// </summary>
	public override void CreatePopup(FrimaEngine.ScreenManager.Layer aLayer, Action<MobsPopup> aOnDone)
	{
		FrimaEngine.MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(m_RData, null, delegate(FrimaEngine.UIScreen x)
		{
			// The created screen must carry a MobsPopup component; otherwise popup is null and the
			// next line throws.
			MobsPopup popup = x.GetComponent<MobsPopup>();
			popup.m_HideMethod = HideMethod.DESTROY;
			popup.ShowPopup(m_InitObjects);

			aOnDone.Invoke(popup);
		}, aLayer);
	}
}
