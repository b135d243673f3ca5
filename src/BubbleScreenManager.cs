/*
 * Opens and closes three kinds of bubble screen through ScreenManagerMobs. Each Show method packs
 * texts and callbacks into an info object and appends the manager's own close handler to the
 * caller's onClose delegate. It then asks the screen manager to show the matching screen with a
 * creation callback. On creation, OnBubbleCreated hands the info to the screen's MobsPopup
 * component. Invoking the info's m_OnClose runs the caller's handler first, then the manager's
 * handler, which unsubscribes itself and hides the screen. Every ShowTextImageBubble overload
 * funnels into the four-argument version.
 */
using System;
using FrimaEngine;
using UnityEngine;

[FrimaManager]
public class BubbleScreenManager : MonoSingleton<BubbleScreenManager> {
	/// <summary>
	/// Request passed in by callers, which ShowTextBubble copies into a TextBubbleInfo;
	/// m_OnCreation is an extra callback that is not copied.
	/// </summary>
	public class TextBubbleCreationInfo {
		public Action<int> m_OnSlideDisplay;
		public Action<TextBubbleInfo> m_OnClose;

		public Action<UIScreen> m_OnCreation;

		public string[] m_Texts;

		public int m_RequestNameIndex         = -1;
		public TextBubblePosition m_Position  = TextBubblePosition.Bottom;
	}

	public class TextBubbleInfo {
		public Action<int> m_OnSlideDisplay;
		public Action<TextBubbleInfo> m_OnClose;

		public string[] m_Texts;

		public int m_RequestNameIndex;
		public string m_NameEntered;
		public TextBubblePosition m_Position;
	}

	public class TextImageBubbleInfo {
		public Action<TextImageBubbleInfo> m_OnClose;
		public Action<int> m_OnSlideDisplay;

		public string[] m_Texts;
		public string[] m_ImagePaths;
	}

	public class KingTextBubbleInfo {
		public Action<KingTextBubbleInfo> m_OnClose;
		public Action<int> m_OnSlideDisplay;

		public string[] m_Texts;
	}

	bool m_Initialized;
	public bool Initialized {
		get { return m_Initialized; }
	}

	protected override void Init() {
		m_Initialized = true;
	}

	protected void OnDestroy() {
		base.OnDestroy();
	}

	#region Bubble text
	public void ShowTextBubble(TextBubbleCreationInfo aInfo) {

		// Set our own callback
		
		var creationInfo = new TextBubbleInfo() { m_Position = aInfo.m_Position, m_Texts = aInfo.m_Texts, m_RequestNameIndex = aInfo.m_RequestNameIndex, m_OnClose = aInfo.m_OnClose + OnTextBubbleClosed, m_OnSlideDisplay = aInfo.m_OnSlideDisplay };

		// The lambda captures creationInfo, so the popup receives this exact object, including the
		// combined close delegate.
		var callback = new Action<UIScreen>(x => OnBubbleCreated(x, creationInfo));
		// Appended after the lambda, so the caller's creation callback runs after the info has
		// been handed to the popup.
		if (aInfo.m_OnCreation != null)
			callback += aInfo.m_OnCreation;

		// Open bubble scree
		MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.BubbleText), callback);
		
	}

	void OnTextBubbleClosed(TextBubbleInfo info) {
		// Remove callback
		info.m_OnClose -= OnTextBubbleClosed;

		MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.BubbleText));
	}



	#endregion

	#region text image bubble
	public void ShowTextImageBubble(string text, string imagePath) {
		ShowTextImageBubble(new string[] { text }, new string[] { imagePath });
	}

	public void ShowTextImageBubble(string[] text, string[] imagePath) {
		ShowTextImageBubble(text, imagePath, null);
	}

	public void ShowTextImageBubble(string text, string imagePath, Action<TextImageBubbleInfo> onClose) {
		ShowTextImageBubble(new string[] { text }, new string[] { imagePath }, onClose);
	}

	public void ShowTextImageBubble(StillframeDefinition stillFrame, Action<TextImageBubbleInfo> onClose) {
		string[] imagePath = new string[stillFrame.m_ImageList.Count];
		for (int i=0; i<imagePath.Length; ++i) {
			// One path per stillframe image, built as folder plus "/" plus name, in the same order
			// as m_ImageList.
			imagePath[i] = stillFrame.m_ImageList[i].path + "/" + stillFrame.m_ImageList[i].name;
		}
		ShowTextImageBubble(stillFrame.GetText(), imagePath, onClose);
	}

	public void ShowTextImageBubble(string[] texts, string[] imagePaths, Action<TextImageBubbleInfo> onClose) {
		ShowTextImageBubble(texts, imagePaths, null, onClose);
	}

	public void ShowTextImageBubble(string[] texts, string[] imagePaths, Action<int> onSlide, Action<TextImageBubbleInfo> onClose) {

		// If onClose is null, null plus the handler yields just the handler, so closing still
		// hides the screen.
		var creationInfo = new TextImageBubbleInfo() { m_Texts = texts, m_ImagePaths = imagePaths, m_OnClose = onClose + OnTextImageBubbleClosed, m_OnSlideDisplay = onSlide };

		var callback = new Action<UIScreen>(x => OnBubbleCreated(x, creationInfo));

		// Open bubble scree
		MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.BubbleTextImage), callback);
		
	}

	void OnTextImageBubbleClosed(TextImageBubbleInfo info) {
		// Remove callback
		info.m_OnClose -= OnTextImageBubbleClosed;

		MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.BubbleTextImage));
	}



	#endregion

	#region King tutorial

	public void ShowKingTextBubble(string[] a_Texts, Action<int> a_OnSlideChange, Action<KingTextBubbleInfo> a_OnClose) {

		var creationInfo = new KingTextBubbleInfo() { m_Texts = a_Texts, m_OnSlideDisplay = a_OnSlideChange, m_OnClose = a_OnClose + OnKingTextBubbleClosed };

		var callback = new Action<UIScreen>(x => OnBubbleCreated(x, creationInfo));

		// Open bubble scree
		MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.GetValue(EScreen.BubbleKingText), callback);

	}

	void OnKingTextBubbleClosed(KingTextBubbleInfo info) {
		// Remove callback
		info.m_OnClose -= OnKingTextBubbleClosed;

		MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(ScreenEnumMapper.GetValue(EScreen.BubbleKingText));
	}

	#endregion






	// Util method used to set our info to our bubble
	void OnBubbleCreated(UIScreen aUiScreen, object aInfo) {
		var popup = aUiScreen.gameObject.GetComponent<MobsPopup>();
		// If the created screen has no MobsPopup, the info object is not passed on.
		if (popup) {
			// ShowPopup takes an object, so all three info types reach the popup through this one
			// path.
			popup.ShowPopup(aInfo);
		}
	}
}
