/*
 * Sends JSON requests to a configured backend one at a time and records each outcome in an
 * HYAsyncResult. StaticInit must run first: it builds the base URL from config plus an API version
 * segment, and sets the JSON and api-key headers. CallMethod gives each call a ticket from
 * totalCalls and waits until currentCall reaches it, so requests go out in call order. A
 * server-busy error is retried with doubling waits, and waitingNum counts the ticketed calls that
 * have not finished.
 */
namespace FENVEVEX {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using UnityEngine;
	
	public static class HYAmazonBackEnd {
		private static string backEndUrl = string.Empty;
		private const string apiVersion = "101";
		private static Dictionary<string, string> headers;
		private static int totalCalls;
		private static int currentCall;
		/// <summary>
		/// Longest retry wait allowed; the first doubled wait above it ends the retries.
		/// </summary>
		private static float maxSeconds = 32.0f;
		private static int waitingNum = 0;

		//Required Methods

		public static IEnumerator CallMethod(string method,Hashtable parameters,HYAsyncResult result) {
			if(Application.internetReachability != NetworkReachability.NotReachable) {
				bool serverBusy = false;
				// Ticket for this call; the counter is advanced at once so that later calls queue
				// behind it.
				int localCall = totalCalls;
				int attempts = 0;
				float seconds = 1;
				totalCalls++;
				byte[] bytes = Encoding.UTF8.GetBytes(Json.jsonEncode(parameters).ToCharArray());
				waitingNum++;
				// Since currentCall advances only when a call ends, a call that never finishes
				// holds up every later call.
				while(localCall != currentCall) {
					yield return null;
				}
				string url = GetUrl(method);
				WWW www = new WWW(	url,
									bytes,
									Headers);
				do {
					serverBusy = false;
					float startTime = Time.time;
					yield return www;
					result.Success = string.IsNullOrEmpty(www.error);
					if(result.Success) {
						result.SetBackendResponse(www.text);
						result.ResponseTime = Time.time - startTime;
					} else {
						result.Text = www.text;
						result.Error = www.error;
						if(www.error == BackEndErrCode.ServerBusy.ToString()) {
							// The first retry waits 1 second and later ones double: 1, 2, 4, 8,
							// 16, 32. On the seventh busy reply the wait would be 64, which is
							// over maxSeconds, so the call ends as a busy failure after seven
							// requests.
							seconds = attempts == 0? seconds : seconds * 2.0f;
							attempts++;
							if(seconds<=maxSeconds) {
								serverBusy = true;
								yield return new WaitForSeconds(seconds);
								// A finished request cannot be sent again, so each retry builds a new one.
								www = new WWW(url, bytes, Headers);
							} else {
								result.Success = false;
								result.Text = "Server Busy";
								result.Error = BackEndErrCode.ServerBusy.ToString();
							}
						}
					}
				} while(serverBusy);
				// The ticket advances only here, after the last attempt, which releases the next
				// queued call.
				currentCall++;
				waitingNum--;
			} else {
				// With no network the call returns at once, without taking a ticket or changing
				// the counters.
				result.Success = false;
				result.Text = "NO Network";
				result.Error = BackEndErrCode.NoNetwork.ToString();
			}
		}

		//StaticInit method
		public static void StaticInit() {
			
			// Example: a configured base value B gives B/101/, and GetUrl appends method names
			// directly, as in B/101/getfirstpurchase.
			backEndUrl = Config.GetString(Config.platformString, "AmazonBackendUrl") + "/" + apiVersion + "/";
			headers = new Dictionary<string, string>();
			headers.Add("Content-Type","application/json");
			headers.Add("x-api-key",Config.GetString(Config.platformString, "AmazonAPIKey"));
			// Both counters start equal, so the first ticket handed out is already current.
			totalCalls = currentCall = 1;
		}

		//Private methods
		private static string GetUrl(string method) {
			
			return backEndUrl + method;
		}

		//Getters/setters
		private static Dictionary<string, string> Headers {
			get { return headers; }
		}

		public static bool HasPendingOperations {
			get { return (waitingNum > 0); }
		}
		
	}
}
