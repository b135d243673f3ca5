/*
 * Stops a coroutine only when both the handle and its owner are non-null; a destroyed owner also
 * compares equal to null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
	/// <summary>
	/// Stops coroutines that may be null.
	/// </summary>
	public static class CoroutineExtensions
	{
		public static void SafeStop(this Coroutine aCoroutine, MonoBehaviour aOwner)
		{
			if (aCoroutine != null && aOwner != null)
			{
				aOwner.StopCoroutine(aCoroutine);
			}
		}

		public static void SafeStopAndClear(List<Coroutine> aCoroutines, MonoBehaviour aOwner)
		{
			foreach (Coroutine coroutine in aCoroutines)
			{
				coroutine.SafeStop(aOwner);
			}
			// Clearing the list afterwards keeps stopped handles from being stopped again.
			aCoroutines.Clear();
		}
	}
}
