/*
 * Holds the outcome of a backend call: transport success, the decoded JSON object, the backend
 * status code, error text and timing. SetBackendResponse decodes the body and derives Status and
 * Success from its status field, and the typed getters read fields of the decoded table through JS
 * helpers.
 */
namespace FENVEVEX {
	using System;
	using System.Collections;
	
	public class HYAsyncResult {
		public bool WasCancelled;
		public bool Success;
		public Hashtable Result;
		public float ResponseTime;
		public string Error = "OK";
		public string Text = string.Empty;
		/// <summary>
		/// Stays -1 until a response with a status field is parsed; callers in these files accept a
		/// result only when Status is 1.
		/// </summary>
		public int Status = -1;
		
		public HYAsyncResult() {
			
		}
		
		public void SetBackendResponse(string response) {
			// The as cast yields null for JSON that isn't an object, such as an array; indexing
			// null then throws, and the catch turns that into Status -777.
			Result = Json.jsonDecode(response) as Hashtable;
			if(Json.lastDecodeSuccessful()) {
				Text = response;
				try {
					// A missing status field is sent down the same malformed path as a status that
					// can't be converted.
					if(Result["status"] == null) {
						throw new FormatException();
					}
					Status = Convert.ToInt32(Result["status"]);
					// Example: {"status":0} succeeds, while {"status":-3,"data":"denied"} fails
					// with Error set to "denied".
					if(Status >= 0) {
						Success = true;
					} else {
						Error = GetString("data");
						Success = false;
					}
				} catch(Exception) {
					// -777 marks a body that decoded but had no usable status, for example a
					// non-numeric one.
					Status = -777;
					Error = "Malformed response: " + response;
					Success = false;
				}
			} else {
				Success = false;
				Error = "Error decoding this JSON string: " + response;
			}
			WasCancelled = false;
			// Only failures are logged, including the decode and malformed-status cases.
			if(!Success) {
				Log.Error("Backend Error: "+Error);
			}
		}
		
		/// <summary>
		/// All getters read from Result, which is null until SetBackendResponse has run.
		/// </summary>
		public string GetString(string key) {
			return JS.GetString(Result,key);
		}
		
		public bool GetBool(string key) {
			return JS.GetBool(Result,key);
		}
		
		public double GetDouble(string key) {
			return JS.GetDouble(Result,key);
		}
		
		public int GetInt(string key) {
			return JS.GetInt(Result,key);
		}
		
		public Hashtable GetObject(string key) {
			return JS.GetObject(Result,key);
		}
		
		public JSonObject GetJSO(string key) {
			return JS.GetJSO(Result,key);
		}
		
		public ArrayList GetArray(string key) {
			return JS.GetArray(Result,key);
		}
		
		public JSonArray GetJSA(string key) {
			return JS.GetJSA(Result,key);
		}
		
		public bool HasKey(string key) {
			return JS.HasKey(Result,key);
		}
	}
}
