using System;
using System.Collections.Generic;

namespace Pelrotix.Reporting
{
	/// <summary>
	/// Queues the game's events by session, keeps them on the device and sends them to the reporting
	/// server in batches.
	/// </summary>
	public interface IReportingService
	{
		string InstallUID { get; }
		bool AutoSend { get; }
		TimeSpan AutoSendInterval { get; }
		void SetContext(string ProjectId, string DeviceType, string BuildVersion, string GameVersion, string DeviceId);
		Promise<Void> SendEvent(string EventId, Dictionary<string, object> Values);
		Promise<Void> ForceSendBatchedEvents();
	}
}
