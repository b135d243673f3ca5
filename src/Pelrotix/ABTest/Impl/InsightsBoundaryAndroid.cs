using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Pelrotix.Impl.Http;
using Pelrotix.Impl.Json;
using Pelrotix.Impl.Logging;
using Logger = Pelrotix.Impl.Logging.Logger;

namespace Pelrotix.ABTest.Impl
{
	/// <summary>
	/// Stands in for the native insights SDK. The insights platform's side on Android: asks the insights server with WWW for a user's variation
	/// of a test, keeps the variables of the variations it got, and posts the recorded events. Without
	/// a user id, the user is the device, as for the native insights SDK.
	/// </summary>
	public class InsightsBoundaryAndroid : MonoBehaviour, IInsightsBoundary
	{
		private readonly Dictionary<string, Dictionary<string, string>> m_Variations = new Dictionary<string, Dictionary<string, string>>();

		public Promise<string> FetchVariation(string a_Url, string a_PublicKey, string a_UserId, string a_TestName)
		{
			string url = a_Url.TrimEnd('/') + "/api/abtest/variation" + HttpRequest.QueryString(new { test = a_TestName, user = User(a_UserId), key = a_PublicKey });
			return new Promise<string>(resolver => StartCoroutine(FetchRoutine(url, resolver)));
		}

		public string GetVariable(string a_VariationId, string a_VariableName)
		{
			Dictionary<string, string> variables;
			string value;
			if (m_Variations.TryGetValue(a_VariationId, out variables) && variables.TryGetValue(a_VariableName, out value))
			{
				return value;
			}
			return null;
		}

		public void RecordEvent(string a_Url, string a_PublicKey, string a_UserId, string a_EventName)
		{
			string body = Json.Serialize(new Dictionary<string, string> { { "event", a_EventName }, { "user", User(a_UserId) }, { "key", a_PublicKey } });
			StartCoroutine(PostRoutine(a_Url.TrimEnd('/') + "/api/abtest/event", body));
		}

		private static string User(string a_UserId)
		{
			return string.IsNullOrEmpty(a_UserId) ? SystemInfo.deviceUniqueIdentifier : a_UserId;
		}

		private IEnumerator FetchRoutine(string a_Url, Promise<string>.Resolver a_Resolver)
		{
			WWW www = new WWW(a_Url);
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				a_Resolver.Reject(new Exception(www.error + " " + www.text));
				yield break;
			}
			FValue answer = Json.Parse(www.text);
			string variationId = answer["id"].As<string>();
			Dictionary<string, string> variables = new Dictionary<string, string>();
			foreach (KeyValuePair<string, FValue> variable in answer["variables"].DictItems)
			{
				variables[variable.Key] = variable.Value.As<string>();
			}
			m_Variations[variationId] = variables;
			a_Resolver.Fulfill(variationId);
		}

		private IEnumerator PostRoutine(string a_Url, string a_Body)
		{
			WWW www = new WWW(a_Url, Encoding.UTF8.GetBytes(a_Body), new Dictionary<string, string> { { "Content-Type", "application/json" } });
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				Logger.Warn("Insights event was not recorded: " + www.error);
			}
		}
	}
}
