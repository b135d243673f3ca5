/// <summary>
/// The widgets of a wallet handed to the action that changes its look after a frame.
/// </summary>
public class ChangeWalletArgs
{
	public UILabel m_Label;
	public UISprite m_Icon;
	public BounceUi m_BounceUI;
}
