/*
 * Sends JSON-encoded requests to a backend one at a time, in the order CallMethod was called, and
 * writes each outcome into the caller's HYAsyncResult. StaticInit builds the base URL from Config
 * using Config.platformString, so Config.StaticInit must run first. StaticInit also resets the
 * ticket counters totalCalls and currentCall to 1. Callers yield on CallMethod as a coroutine
 * until the result is filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace FENVEVEX
{
	public static class HYBackEnd
	{
		private static Dictionary<string, string> headers;

		private static string backEndUrl = String.Empty;
		private const string apiVersion = "100";

		//yield until this call method finishes
		public static IEnumerator CallMethod(string method, Hashtable parameters, HYAsyncResult result)
		{
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				bool serverBusy = false;
				int localCall = totalCalls;
				int attempts = 0;
				float seconds = 1f;

				totalCalls++;

				byte[] bytes = Encoding.UTF8.GetBytes(Json.jsonEncode(parameters).ToCharArray());

				waitingNum++;

				// This is a ticket queue: each call took localCall = totalCalls before
				// incrementing it, and it proceeds only once currentCall reaches that ticket,
				// which the previous call advances when it finishes.
				while (localCall != currentCall)
				{
					yield return null; //retry after next one iterates
				}
				string url = GetUrl(method);
				WWW www = new WWW(url, bytes, Headers);

				do
				{
					serverBusy = false;
					float startTime = Time.time;

					yield return www; //wait until response is received

					result.Success = string.IsNullOrEmpty(www.error);

					if (result.Success)
					{
						result.SetBackendResponse(www.text);
						result.ResponseTime = Time.time - startTime;
					}
					else
					{
						result.Text = www.text;
						result.Error = www.error;

						if (www.error == BackEndErrCode.ServerBusy.ToString())
						{
							// Backoff waits 1, 2, 4, 8, 16, then 32 seconds; the seventh busy
							// reply doubles to 64, exceeds maxSeconds and ends the loop as a
							// failure.
							seconds = (attempts == 0) ? seconds : seconds * 2;
							attempts++;

							if (seconds <= maxSeconds)
							{
								serverBusy = true;
								yield return new WaitForSeconds(seconds);
								www = new WWW(url, bytes, Headers);
							}
							else
							{
								result.Success = false;
								result.Text = "Server Busy";
								result.Error = BackEndErrCode.ServerBusy.ToString();
							}
						}


					}
				} while (serverBusy);

				currentCall++;
				waitingNum--;
			}
			else
			{
				// Offline calls fail at once without taking a ticket, so they neither wait in the
				// queue nor advance it.
				result.Success = false;
				result.Text = "NO Network";
				result.Error = BackEndErrCode.NoNetwork.ToString();
			}
		}

		// Initialization, BackEnd URL, Headers, etc
		public static void StaticInit()
		{
			backEndUrl = Config.GetString(Config.platformString, "BackendUrl") + "/" + apiVersion + "/";
			headers = new Dictionary<string, string>();
			headers.Add("Content-Type", "application/json");
			totalCalls = currentCall = 1;
		}

		private static string GetUrl(string method)
		{
			return backEndUrl + method;
		}

		private static Dictionary<string, string> Headers
		{
			get { return headers; }
		}


		private static float maxSeconds = 32f;
		private static int totalCalls;
		private static int currentCall;
		private static int waitingNum = 0;

		public static bool HasPendingOperations
		{
			get { return waitingNum > 0; }
		}
	}
}
