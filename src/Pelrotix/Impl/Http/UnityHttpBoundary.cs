/*
 * Runs each request as a coroutine on this component and settles the returned promise when WWW
 * finishes.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using Pelrotix.Impl.Logging;
using Logger = Pelrotix.Impl.Logging.Logger;

namespace Pelrotix.Impl.Http
{
	/// <summary>
	/// Sends requests with WWW over the frames and settles their promise on the main thread.
	/// </summary>
	public class UnityHttpBoundary : MonoBehaviour, IHttpBoundary
	{
		public Promise<string> Send(HttpRequest a_Request)
		{
			return new Promise<string>(resolver => StartCoroutine(SendRoutine(a_Request, resolver)));
		}

		private IEnumerator SendRoutine(HttpRequest a_Request, Promise<string>.Resolver a_Resolver)
		{
			// Without a body, WWW sends a GET; with one, it sends a POST with the request's
			// headers.
			byte[] body = a_Request.Body == null ? null : Encoding.UTF8.GetBytes(a_Request.Body);
			WWW www = new WWW(a_Request.Url, body, a_Request.Headers);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				a_Resolver.Fulfill(www.text);
			}
			else
			{
				Logger.Warn("Request to " + a_Request.Url + " failed: " + www.error);
				// The rejection carries both the error and any answer text, which may hold the
				// server's reason.
				a_Resolver.Reject(new Exception(www.error + " " + www.text));
			}
		}
	}
}
