// Stand-in for the Pushwoosh push notifications plugin: registering gives a device token at
// once; the registration and the tags set are kept in memory.
using System;
using System.Collections.Generic;

public class Pushwoosh
{
	private static readonly Pushwoosh s_Instance = new Pushwoosh();

	private readonly Dictionary<string, string> m_Tags = new Dictionary<string, string>();

	public event Action<string> OnRegisteredForPushNotifications;
	// Registration never fails here, so this is never raised.
#pragma warning disable 0067
	public event Action<string> OnFailedToRegisteredForPushNotifications;
#pragma warning restore 0067

	public static Pushwoosh Instance
	{
		get { return s_Instance; }
	}

	// The device token while registered for push notifications, else null.
	public string PushToken { get; private set; }

	public IReadOnlyDictionary<string, string> Tags
	{
		get { return m_Tags; }
	}

	public void RegisterForPushNotifications()
	{
		if (PushToken == null)
		{
			PushToken = Guid.NewGuid().ToString("N");
		}
		OnRegisteredForPushNotifications?.Invoke(PushToken);
	}

	public void UnregisterForPushNotifications()
	{
		PushToken = null;
	}

	public void SetStringTag(string aName, string aValue)
	{
		m_Tags[aName] = aValue;
	}
}
