/*
 * Logging helpers driven by two build symbols. Conditional attributes strip every call to Assert,
 * Info, both Warning overloads, ErrorTesting and ListTextures, arguments included, unless
 * TEST_BUILD is defined. Error is always compiled, but its call to ErrorShipping vanishes unless
 * SHIPPING_BUILD is defined, so errors reach ErrorList only in that build. On iPhone, messages
 * also go to the app info's DeviceLog.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Diagnostics;

namespace FENVEVEX {
	public class Log {
		/// <summary>
		/// Filled by ErrorTesting and ErrorShipping.
		/// </summary>
		static public List <string> ErrorList = new List<string>();

		/// <summary>
		/// Static for the session: once the dialog's second button is pressed, later asserts still
		/// log but show no dialog.
		/// </summary>
		private static bool bWantAsserts = true;

		[Conditional("TEST_BUILD")]
		public static void Assert(bool test, string message)
		{
			if (!test) {
				string stacktrace = String.Empty;
				UnityEngine.Debug.LogError(message + "\n" + stacktrace);
				if (Application.platform == RuntimePlatform.IPhonePlayer) {
					UtilFactory.GetAppInfo().DeviceLog("ASSERT: " + message + "\n" + stacktrace);
				}
				if (bWantAsserts) {
					HYRoot.StartCo(ShowAssertDlg(message));
				}
			}
		}

		static System.Collections.IEnumerator ShowAssertDlg(string message) {
			string [] buttonsLabels = new string [] { "Ok", "Silence Asserts" };
			yield return HYRoot.StartCo(HYRoot.MessageBox.Show("Assert!", message, buttonsLabels));
			// Index 1 is the "Silence Asserts" label.
			if (HYRoot.MessageBox.ButtonPressed == 1) {
				bWantAsserts = false;
			}
		}
		
		[Conditional("TEST_BUILD")]
		public static void Info(object message, params System.Object[] p)
		{
			string msg;
			if (message is string) {
				// Formatting only happens with extra arguments, e.g. Info("{0} fps", 30) logs "30
				// fps"; a lone string containing braces is logged as is.
				if (p != null && p.Length > 0) {
					msg = String.Format(message as string, p);
				} else {
					msg = message as string;
				}
			} else{
				// A null non-string message logs null.
				msg = message != null ? message.ToString() : null;
			}
			UnityEngine.Debug.Log(msg);
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				UtilFactory.GetAppInfo().DeviceLog(msg);
			}
		}

		[Conditional("TEST_BUILD")]
		public static void Warning(string message, params System.Object[] p)
		{
			string msg;
			if (message is string) {
				if (p != null && p.Length > 0) {
					msg = String.Format(message, p);
				} else {
					msg = message;
				}
			} else {
				msg = message;
			}
			UnityEngine.Debug.LogWarning(msg);
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				UtilFactory.GetAppInfo().DeviceLog("WARNING:" + msg);
			}
		}

		[Conditional("TEST_BUILD")]
		public static void Warning(bool condition, string message, params System.Object[] p)
		{
			if (!condition) {
			}
		}

		public static void Error(object message, params System.Object[] p)
		{
			ErrorShipping(message, p);
		}

		[Conditional("TEST_BUILD")]
		private static void ErrorTesting(object message, params System.Object[] p)
		{
			string msg;
			if (message is string) {
				if (p != null && p.Length > 0) {
					msg = String.Format(message as string, p);
				} else {
					msg = (string) message;
				}
				UnityEngine.Debug.LogError(msg);
			}
			else {
				UnityEngine.Debug.LogError(message);
				msg = message.ToString();
			}

			ErrorList.Add(msg);
		}
		
		[Conditional("SHIPPING_BUILD")]
		private static void ErrorShipping(object message, params System.Object[] p)
		{
			string msg;

			// A formatting failure, e.g. Error("{1}", "a") throwing FormatException, or a null
			// non-string message, is caught and recorded as exception text instead.
			try {
				if (message is string) {
					if (p != null && p.Length > 0) {
						msg = String.Format(message as string, p);
					} else {
						msg = (string)message;
					}
				} else {
					msg = message.ToString();
				}
			} catch (System.Exception e) {
                msg = "Exception raised in Log.Error: " + e.ToString();
            }

			ErrorList.Add(msg);
		}
		 
		[Conditional("TEST_BUILD")]
		static public void ListTextures() {
			string s = "LOADED TEXTURES\n";

			UnityEngine.Object [] textures = Resources.FindObjectsOfTypeAll(typeof(Texture));
			foreach (UnityEngine.Object t in textures) {
				s += t.name;
				// Textures that are not Texture2D get only their name.
				Texture2D t2d = t as Texture2D;
				if (t2d) {
					s += " " + t2d.width + " " + t2d.height + " " + t2d.format;
				}
				s += "\n";
			}
			// With no extra arguments Info skips String.Format, so braces in texture names appear
			// literally.
			Info(s);
		}
	}
}
