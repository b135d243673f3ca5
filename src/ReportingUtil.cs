using System;
using System.Collections.Generic;
using Pelrotix.Impl.Http;
using Pelrotix.Reporting;
using UnityEngine;

/// <summary>
/// Sends the game's events to the reporting server through the Pelrotix reporting service, once it
/// knows the game and the device, and hits the analytics server's page view pixel.
/// </summary>
public static class ReportingUtil
{
	private static IReportingService s_InitializedService;

	public static void CheckInit()
	{
		IReportingService service = PelrotixAPI.ReportingService;
		// Compared by reference, so a replaced service gets the game and device context again
		// before its first event.
		if (service != s_InitializedService)
		{
			service.SetContext(Application.identifier, Application.platform.ToString(), Application.version, BundleVersion.GetBundleVersion, SystemInfo.deviceUniqueIdentifier);
			s_InitializedService = service;
		}
	}

	public static void SendEvent(string aEventId)
	{
		SendEvent(aEventId, null, false);
	}

	public static void SendEvent(string aEventId, Dictionary<string, object> aValues)
	{
		SendEvent(aEventId, aValues, false);
	}

	// With aGroupValues, numbers are sent grouped (see ToGroupedValue).
	public static void SendEvent(string aEventId, Dictionary<string, object> aValues, bool aGroupValues)
	{
		CheckInit();
		Dictionary<string, object> values = null;
		if (aValues != null)
		{
			// A copy, so grouping never changes the caller's dictionary; null values stay null.
			values = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> value in aValues)
			{
				values[value.Key] = aGroupValues ? ToGroupedValue(value.Value) : value.Value;
			}
		}
		// A failed send is only logged as a warning.
		PelrotixAPI.ReportingService.SendEvent(aEventId, values)
			.Catch(ex => Debug.LogWarning("Event " + aEventId + " was not reported: " + ex.Message));
	}

	public static void Log(string aMessage)
	{
		Debug.Log(aMessage);
	}

	public static void SendPageViewPixel()
	{
		ServerConfig config = Resources.Load<ServerConfig>(ServerConfig.RESOURCE_PATH);
		new WWW(config.m_PageViewPixelAddress + HttpRequest.QueryString(new { uid = PelrotixAPI.ReportingService.InstallUID, page = Application.productName, v = Application.version }));
	}

	/// <summary>
	/// The value cut to its two leading significant digits (1234 gives 1200, 0.567 gives 0.56), so
	/// that reported values fall into few groups.
	/// </summary>
	public static double ToGroupedValue(double aValue)
	{
		if (aValue == 0)
		{
			return 0;
		}
		// For 1234, Log10 floors to 3 and unit is 100; 12.34 truncates to 12, giving 1200.
		// Rounding to 9 places first stops a quotient like 11.9999999999 from truncating to 11.
		double unit = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(aValue))) - 1);
		return Math.Round(Math.Truncate(Math.Round(aValue / unit, 9)) * unit, 9);
	}

	private static object ToGroupedValue(object aValue)
	{
		if (aValue is int)
		{
			return (int)ToGroupedValue((int)aValue);
		}
		if (aValue is float)
		{
			return (float)ToGroupedValue((float)aValue);
		}
		if (aValue is double)
		{
			return ToGroupedValue((double)aValue);
		}
		// Only int, float and double are grouped; other types pass unchanged.
		return aValue;
	}
}
