/// <summary>
/// The notifications that the device shows while the game is closed; no notification is scheduled.
/// </summary>
public class LocalNotification : MonoSingleton<LocalNotification>
{
	protected override void Init()
	{
		// Survives scene loads, so the one instance outlives level changes.
		DontDestroyOnLoad(gameObject);
	}

	public void RefreshLocalNotification()
	{
	}
}
