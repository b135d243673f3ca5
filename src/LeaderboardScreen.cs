/// <summary>
/// Back shows the main screen through ScreenManagerMobs and then hides this screen.
/// </summary>
public class LeaderboardScreen : UIScreen
{
    public void OnClickBack()
    {
        MonoSingleton<ScreenManagerMobs>.Instance.ShowScreen(ScreenEnumMapper.Value[EScreen.MainScreen]);

        MonoSingleton<ScreenManagerMobs>.Instance.HideScreen(this);
    }
}
