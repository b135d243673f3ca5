// Stand-in for the Pushwoosh push notifications plugin: registering gives a new device token at
// once; the tags set are not kept.
using System;

public class Pushwoosh
{
	private static readonly Pushwoosh s_Instance = new Pushwoosh();

	public event Action<string> OnRegisteredForPushNotifications;
	// Registration never fails here, so this is never raised.
#pragma warning disable 0067
	public event Action<string> OnFailedToRegisteredForPushNotifications;
#pragma warning restore 0067

	public static Pushwoosh Instance
	{
		get { return s_Instance; }
	}

	public void RegisterForPushNotifications()
	{
		OnRegisteredForPushNotifications?.Invoke(Guid.NewGuid().ToString("N"));
	}

	public void UnregisterForPushNotifications()
	{
	}

	public void SetStringTag(string aName, string aValue)
	{
	}
}
