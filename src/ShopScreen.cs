/*
 * The back button shows the upgrade screen through ScreenManagerMobs, then hides this shop screen.
 */
using UnityEngine;
using FrimaEngine;

public class ShopScreen : UIScreen
{
    public void OnClickBack()
    {
        MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.Upgrade]);
        MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
    }

}
