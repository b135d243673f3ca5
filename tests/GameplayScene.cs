// Runs the game from its start (the first scene, the server stand-in) until GameManager has started
// the gameplay managers in the level that the scene loading brings, then plays as a player would:
// closes the popups, presses Play and taps at what the game camera shows.
using System;
using System.Collections.Generic;
using System.Linq;
using FrimaEngine;
using UnityEngine;

public sealed class GameplayScene : IDisposable
{
	private const int READING_FRAMES = 15;
	private const string PLAYER_NAME = "Tapper";

	private readonly GameServer m_Server;
	private readonly Dictionary<MobsPopup, int> m_PopupsShownSince = new Dictionary<MobsPopup, int>();
	/// <summary>
	/// -1 while the panel has not been seen open; it goes back to -1 once its button is tapped.
	/// </summary>
	private int m_PanelOpenSince = -1;

	/// <summary>The errors and exceptions logged since the start.</summary>
	public readonly List<string> Errors = new List<string>();

	public GameplayScene()
	{
		// Subscribed before the server and the first scene start, so errors logged while they
		// start are kept too; Dispose removes the handler so a later scene's logs never land here.
		Debug.LogReceived += OnLog;
		m_Server = GameServerStart.Start();
		FirstScene.Build();
		PlayerLoop.RunUntil(() => GameManager.IsInstantiated && GameManager.Instance.Initialized && UnityEngine.Object.FindObjectOfType<MainScreen>() != null, 3000);
	}

	private void OnLog(string aMessage, LogType aType)
	{
		if (aType == LogType.Error || aType == LogType.Exception)
		{
			Errors.Add(aMessage);
		}
	}

	/// <summary>Closes the popups that the main screen shows, presses Play once the screens are shown and runs until the face's first mobs walk.</summary>
	public void Play()
	{
		PlayerLoop.RunUntil(() =>
		{
			ClosePopups();
			// The Play tap is a touch at the button's screen position, so it waits until no popup
			// or blocker is left.
			return UnityEngine.Object.FindObjectOfType<MobsPopup>() == null && UnityEngine.Object.FindObjectOfType<FullscreenBlocker>() == null;
		}, 300);
		TapButton(UnityEngine.Object.FindObjectOfType<MainScreen>(), "PlayOverlay/PlayButton");
		UntilMobsWalk();
	}

	/// <summary>
	/// Closes the popups that have shown for a while (the player reads them first): a tutorial bubble
	/// is tapped through by its button that shows (the player taps the name field and types a name
	/// when it asks; one whose buttons the game hid waits for what it asks), another popup by its
	/// close button, or else by the back key;
	/// the upgrade panel that a tutorial step opened is closed by its play button.
	/// </summary>
	public void ClosePopups()
	{
		UpgradeScreen upgrades = GameManager.IsInstantiated ? GameManager.Instance.m_UpgradeScreen : null;
		// The panel is handled only while no popup shows, so a popup over it is read and closed
		// first.
		if (upgrades != null && upgrades.IsPanelOpen && UnityEngine.Object.FindObjectOfType<MobsPopup>() == null)
		{
			if (m_PanelOpenSince < 0)
			{
				m_PanelOpenSince = Time.frameCount;
			}
			else if (Time.frameCount - m_PanelOpenSince >= READING_FRAMES)
			{
				m_PanelOpenSince = -1;
				TapButton(upgrades.m_OpenButtonIcon);
			}
		}
		foreach (MobsPopup popup in UnityEngine.Object.FindObjectsOfType<MobsPopup>())
		{
			int shownSince;
			if (!m_PopupsShownSince.TryGetValue(popup, out shownSince))
			{
				m_PopupsShownSince[popup] = Time.frameCount;
			}
			else if (Time.frameCount - shownSince >= READING_FRAMES)
			{
				// The timer restarts on each tap, so a popup that stays, such as a bubble with
				// several pages, gets one tap every READING_FRAMES frames.
				m_PopupsShownSince[popup] = Time.frameCount;
				BubbleTextScreen bubble = popup as BubbleTextScreen;
				if (bubble != null && bubble.m_ContentName.gameObject.activeSelf)
				{
					TapButton(bubble, bubble.m_NameUIInput.transform);
					Input.SetInputString(PLAYER_NAME);
					// One frame lets the field take the typed name before TapThrough taps the
					// bubble's button.
					PlayerLoop.Frame();
				}
				TapThrough(popup);
			}
		}
	}

	/// <summary>
	/// Taps a popup's button as a player does: a bubble's button or a close button that shows, else
	/// (not for a bubble, whose buttons the game hid) the back key.
	/// </summary>
	public static void TapThrough(MobsPopup aPopup)
	{
		Transform button = aPopup.GetComponentsInChildren<UIButton>().Select(b => b.transform).FirstOrDefault(b => b.name == "Button" || b.name == "NameButton" || b.name == "CloseButton");
		if (button != null)
		{
			TapButton(button);
		}
		else if (!(aPopup is BaseBubbleScreen))
		{
			UITests.PressBack();
		}
	}

	/// <summary>Runs, closing what pops up, until a mob walks on the face.</summary>
	public void UntilMobsWalk()
	{
		PlayerLoop.RunUntil(() =>
		{
			ClosePopups();
			return MobManager.Instance.GetAllMobs().Exists(aMob => !aMob.IsSpawningOrUnspawning());
		}, 1200);
	}

	/// <summary>Taps the walking mobs, closing what pops up, until the condition holds.</summary>
	public void TapMobsUntil(Func<bool> aCondition)
	{
		PlayerLoop.RunUntil(() =>
		{
			ClosePopups();
			Mob mob = MobManager.Instance.GetAllMobs().Find(aMob => !aMob.IsSpawningOrUnspawning());
			if (mob != null)
			{
				Tap(mob.m_Position);
			}
			return aCondition();
		}, 1200);
	}

	/// <summary>Touches the screen at a point for one frame, lifts the finger, then runs the frames after the tap.</summary>
	public static void TapScreen(Vector3 aScreenPoint, int aFramesAfter)
	{
		// A tap spans a frame with Began and one with Ended; clearing the touches afterwards
		// leaves the following frames with no finger.
		Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(aScreenPoint.x, aScreenPoint.y), phase = TouchPhase.Began });
		PlayerLoop.Frame();
		Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(aScreenPoint.x, aScreenPoint.y), phase = TouchPhase.Ended });
		PlayerLoop.Frame();
		Input.SetTouches();
		for (int i = 0; i < aFramesAfter; ++i)
		{
			PlayerLoop.Frame();
		}
	}

	/// <summary>Presses the screen at a point, moves the finger by aMove in ten steps, a frame each, then lifts it.</summary>
	public static void DragScreen(Vector2 aFrom, Vector2 aMove)
	{
		Vector2 finger = aFrom;
		Input.SetTouches(new Touch { fingerId = 0, position = finger, phase = TouchPhase.Began });
		for (int i = 0; i < 10; ++i)
		{
			PlayerLoop.Frame();
			// Each step moves a tenth of aMove, so the finger ends at aFrom + aMove; aMove (0,
			// 200) moves it 20 pixels a step.
			finger += aMove * 0.1f;
			Input.SetTouches(new Touch { fingerId = 0, position = finger, phase = TouchPhase.Moved });
		}
		PlayerLoop.Frame();
		Input.SetTouches(new Touch { fingerId = 0, position = finger, phase = TouchPhase.Ended });
		PlayerLoop.Frame();
		Input.SetTouches();
	}

	/// <summary>
	/// Drags a list as a player does until aDone holds: the finger presses the shown entry nearest the
	/// end it moves from (the lowest when it moves up, aMove above 0) and moves aMove pixels, then the list settles.
	/// </summary>
	public static bool DragListUntil(UIScrollList aList, float aMove, Func<bool> aDone)
	{
		return PlayerLoop.RunUntil(() =>
		{
			if (aDone())
			{
				return true;
			}
			// Ordering by y times aMove puts the lowest shown entry first when aMove is above 0
			// and the highest when below. At least one entry must show, else First throws.
			Transform entry = aList.Children.Where(c => c.m_Model != null && Shows(c.m_Model.transform)).Select(c => c.m_Model.transform).OrderBy(t => t.position.y * aMove).First();
			DragScreen(aList.m_Cam.WorldToScreenPoint(entry.position), new Vector2(0f, aMove));
			PlayerLoop.RunFrames(30);
			return false;
		}, 20);
	}

	/// <summary>Whether the camera that shows the control has it within its view's height.</summary>
	public static bool Shows(Transform aControl)
	{
		// Viewport y runs from 0 to 1 up the view: 0.95 gives 0.45 and counts as shown, 1.0 does
		// not. x is not checked.
		return Mathf.Abs(CameraOf(aControl).WorldToViewportPoint(aControl.position).y - 0.5f) < 0.5f;
	}

	/// <summary>Touches the screen where the game camera shows the position, for one frame, then lifts the finger.</summary>
	public void Tap(Vector3 aWorldPosition)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint(aWorldPosition);
		TapScreen(screen, 1);
	}

	/// <summary>Taps a button of a screen, found by its path under the screen, where the screen's camera shows it.</summary>
	public void TapButton(UIScreen aScreen, string aButton)
	{
		TapButton(aScreen, aScreen.transform.Find(aButton));
	}

	/// <summary>Taps a button of a screen where the screen's camera shows it, then lets the frame after the tap run.</summary>
	public void TapButton(UIScreen aScreen, Transform aButton)
	{
		Vector3 screen = aScreen.m_ScreenCameras[0].WorldToScreenPoint(aButton.position);
		TapScreen(screen, 2);
	}

	/// <summary>
	/// The camera that shows a button: for an entry of a scrolled list, the list's camera, else the
	/// first camera of the screen that holds it.
	/// </summary>
	public static Camera CameraOf(Transform aButton)
	{
		// The list is looked for first, so an entry of a list inside a screen uses the list's
		// camera.
		UIScrollList list = aButton.GetComponentInParent<UIScrollList>();
		if (list != null)
		{
			return list.m_Cam;
		}
		return aButton.GetComponentInParent<UIScreen>().m_ScreenCameras[0];
	}

	/// <summary>Taps a button where the camera that shows it puts it, then lets the frame after the tap run.</summary>
	public static void TapButton(Transform aButton)
	{
		Vector3 screen = CameraOf(aButton).WorldToScreenPoint(aButton.position);
		TapScreen(screen, 2);
	}

	public void Dispose()
	{
		Debug.LogReceived -= OnLog;
		m_Server.Dispose();
	}
}
