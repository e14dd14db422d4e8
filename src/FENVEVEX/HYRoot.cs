/*
 * MonoBehaviour singleton that Awake registers as the static Instance. It exposes platform
 * services created through UtilFactory, a shared coroutine runner, and entry points for native
 * messages. Awake creates only the app info and the message box; ranking, performance, push
 * notifications and sharing need their protected Init or Create methods, and their static getters
 * return null until then. The service getters and StartCo read m_Instance, so they fail before
 * Awake. Store callbacks forward their string payload to the matching event in the static
 * purchasesEvents.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;


namespace FENVEVEX
{
	[System.Serializable]
	public class HYRoot : MonoBehaviour
	{
		protected static HYRoot m_Instance = null;
		private static bool isTestBuild;
		private static bool isEditor;
		public static PurchasesEvents purchasesEvents = new PurchasesEvents();

		private IRanking ranking;
		private IPerformance performance;
		private IAppInfo appInfo;
		private IPushNotification pushNotification;
		private IAppShare appShare;
		private IMessageBox messageBox;

		public static bool IsTestBuild { get { return isTestBuild; } }
		public static bool RunningInEditor { get { return isEditor; } }

		protected void Awake()
		{
			// Config.SetPlatformString appends "Shipping" while this flag is false, and HYBackEnd
			// picks its URL section by that platform string.
			isTestBuild = false;
			isEditor = false;
			m_Instance = this;

			if (IsTestBuild)
			{
				Debug.Log("THIS IS A TEST BUILD");
			}

			InitAppInfo();

			InitMessageBox();
		}

		protected void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
			{
			}
		}

		public static HYRoot Instance
		{
			get { return m_Instance; }
		}

		protected void CreateRanking(IRanking.LoginEnd loginSuccess)
		{
			ranking = UtilFactory.GetRanking();
			// The handler is subscribed before Login, so a login that ends during the Login call
			// still reaches it.
			ranking.OnLoginEnd += loginSuccess;
			ranking.Login();
		}

		protected void InitPerformanceConfig()
		{
			performance = UtilFactory.GetPerformanceConfig();
			performance.Init();
		}

		protected void InitAppInfo()
		{
			appInfo = UtilFactory.GetAppInfo();
			appInfo.Init();
		}

		protected void InitPushNotification()
		{
			pushNotification = UtilFactory.GetPushNotification();
			pushNotification.Init();

			StartCo(pushNotification.SendToken());
		}

		protected void InitAppShare()
		{
			appShare = UtilFactory.GetAppShare();
		}

		protected void InitMessageBox()
		{
			messageBox = UtilFactory.GetMessageBox();
		}

		public static IRanking Ranking
		{
			get { return m_Instance.ranking; }
		}

		public static IPerformance Performance
		{
			get { return m_Instance.performance; }
		}

		public static IAppInfo AppInfo
		{
			get { return m_Instance.appInfo; }
		}

		public static IPushNotification PushNotification
		{
			get { return m_Instance.pushNotification; }
		}

		public static IAppShare AppShare
		{
			get { return m_Instance.appShare; }
		}

		public static IMessageBox MessageBox
		{
			get { return m_Instance.messageBox; }
		}

		// Start a coroutine
		public static Coroutine StartCo(IEnumerator routine)
		{
			// Every coroutine started here runs on the singleton, so it stops if that GameObject
			// is destroyed or deactivated; CoLock.Wait and CoLock.WaitAndGetLock rely on this
			// runner.
			return Instance.StartCoroutine(routine);
		}

		// Stops coroutine
		public static void StopCo(Coroutine co)
		{
			// A null handle is ignored, so callers may pass a handle that was never started.
			if (co != null)
				Instance.StopCoroutine(co);
		}

		public static string LocalUniqueId
		{
			get { return SystemInfo.deviceUniqueIdentifier; }
		}

		public static void SendRegistrationToServer(string deviceToken)
		{
			Analytics.EnablePushNotifications(deviceToken);
		}

		#region iOS native Callbacks

		// Called when a button was pressed
		public void ButtonPressed(string button)
		{
			// IMessageBox.Show passes this GameObject's name and "ButtonPressed" to the native
			// side, so renaming this method breaks the reply. Setting MessageBox.ButtonPressed
			// clears the waiting flag, which releases the Show coroutine and lets the next queued
			// window open. A non-numeric string makes int.Parse throw.
			MessageBox.ButtonPressed = int.Parse(button);
		}

		
		/// <summary>
		/// Contains the errors related StoreKits and also their callbacks
		/// </summary>
		public class PurchasesEvents{
			/// <summary>
			/// Each of these events except UpdatePricesComplete is fired by the HYRoot method with
			/// the matching name; listeners attach to the static instance, so they outlive any
			/// single HYRoot.
			/// </summary>
			public StringEvent InitializeCallback = new StringEvent();
			public StringEvent BuyCompleteCallback = new StringEvent();
			public StringEvent RestorePurchasesCompleteCallback = new StringEvent();
			public StringEvent BuyFailedCallback = new StringEvent();
			public StringEvent RestorePurchasesCallback = new StringEvent();
			public UnityEvent UpdatePricesComplete = new UnityEvent ();
			public StringEvent RestoreGamesComplete= new StringEvent();
		}

		// Callback methods called from iOSIPhoneStore.mm
		public void InitializeCallback(string result)
		{
			purchasesEvents.InitializeCallback.Invoke(result);
		}

		public void BuyCompleteCallback(string result)
		{
			purchasesEvents.BuyCompleteCallback.Invoke(result);
		}

		public void BuyFailedCallback(string result)
		{
			purchasesEvents.BuyFailedCallback.Invoke(result);
		}

		public void RestorePurchasesCallback(string result)
		{
			purchasesEvents.RestorePurchasesCallback.Invoke(result);
		}
		public void RestorePurchasesCompleteCallback(string result)
		{
			purchasesEvents.RestorePurchasesCompleteCallback.Invoke(result);
		}

		public void RestoreGamesCompleteCallback(string result)
		{
			purchasesEvents.RestoreGamesComplete.Invoke(result);

		}
		#endregion
	}
}
