/*
 * A title and description popup whose Close hides it through the screen manager, outside the
 * MobsPopup close flow.
 */
using FrimaEngine;

public class GameAlertPopup : UIScreen
{
    public UILabel m_TitleLabel;
    public UILabel m_DescLabel;

    public override void InitInfos(object a_Infos)
    {
        base.InitInfos(a_Infos);
    }

    protected void OnDestroy()
    {
        base.OnDestroy();
    }

    public void Close()
    {
        MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
    }
}
