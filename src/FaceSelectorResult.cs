/// <summary>
/// What the face selector hands back when it closes: the popup, the action and the chosen progression.
/// </summary>
public class FaceSelectorResult
{
	public FaceSelectorPopup m_Popup;
	/// <summary>
	/// For Cancel, the progression is the one selected when the popup closed.
	/// </summary>
	public FaceSelectorAction m_Action;
	public PlayerProgression m_PlayerProgression;
}
