/*
 * Base for tutorial steps that report analytics funnel events. SendEvent gathers six player-state
 * values from the analytics, data-center and level managers and sends them under a name built from
 * the concrete step's type.
 */
using System;
using System.Collections.Generic;
using FrimaEngine;

[Serializable]
public abstract class FTUEBaseStep : UnityBehaviour
{
	protected FTUEBaseStep()
	{
	}

	protected void SendEvent()
	{
		Dictionary<string, object> l_EventParams = new Dictionary<string, object>();
		
		l_EventParams.Add(MonoSingleton<AnalyticsManager>.Instance.GameAgeID, MonoSingleton<AnalyticsManager>.Instance.GameAge);
		l_EventParams.Add(MonoSingleton<AnalyticsManager>.Instance.SessionPlayedID, MonoSingleton<AnalyticsManager>.Instance.SessionPlayed);
		l_EventParams.Add(MonoSingleton<EndlessDataCenter>.Instance.CurrentFaceLevelID, MonoSingleton<LevelManager>.Instance.PlayerProgression.ToFaceLevel());
		l_EventParams.Add(MonoSingleton<AnalyticsManager>.Instance.GameTimeID, MonoSingleton<AnalyticsManager>.Instance.UnpreciseGameTimeStr);
		l_EventParams.Add (MonoSingleton<AnalyticsManager>.Instance.PlayerPersonaID, MonoSingleton<AnalyticsManager>.Instance.PlayerPersona);
		l_EventParams.Add (MonoSingleton<AnalyticsManager>.Instance.SpenderPersonaID, MonoSingleton<AnalyticsManager>.Instance.SpenderPersona);
		// GetType gives the runtime subclass, so a step class named FTUEStepX sends
		// Funnel_FTUEStepX. Dictionary.Add throws on a repeated key, so the six ID properties
		// above must all differ.
		ReportingUtil.SendEvent("Funnel_" + GetType().Name, l_EventParams, true);
	}
}
