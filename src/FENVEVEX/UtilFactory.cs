using UnityEngine;

namespace FENVEVEX
{
	public static class UtilFactory
	{
		public static IPurchases GetPurchases()
		{
#if UNITY_EDITOR
#		if AND_PURCHASES	
				return new AndroidPurchases();
#		else
				return new PHPurchases();				
#		endif
#elif UNITY_ANDROID
				return new AndroidPurchases();				
#elif UNITY_IPHONE
			return new iOSPurchases();
#else
			return null;
#endif
		}

		public static IRanking GetRanking()
		{
#if UNITY_EDITOR
#		if AND_RANKINGS	
			return new GooglePlayGames();
#		else
			return new PHRanking();
#		endif
#elif UNITY_ANDROID
			return new GooglePlayGames();
#elif UNITY_IPHONE
			return new GameCenter();
#else
			return new PHRanking();
#endif
		}

		public static IPerformance GetPerformanceConfig()
		{
			// NOTE: To avoid throwing an unknown QualitySettings_SetQualityLevel internal call
			//       exception and/or NullReferenceException (depending on the platform)
			//       we return a dummy reference.
#if UNITY_EDITOR
			if (Application.isPlaying)
			{
#	if AND_PERFORMANCE
				return new AndroidPerformance();
#	else
				return new PHPerformance();
#	endif
			}
			return null;
#elif UNITY_ANDROID
			return new PHPerformance();
#else
			return new PHPerformance();
#endif
		}

		public static IAppInfo GetAppInfo()
		{
#if UNITY_EDITOR
#	if AND_INFO
			return new AndroidAppInfo();
#	else
			return new PHAppInfo();				
#	endif
#elif UNITY_ANDROID
			return new AndroidAppInfo();
#elif UNITY_IPHONE
			return new iOSAppInfo();			
#else
			return new PHAppInfo();
#endif
		}

		public static IPushNotification GetPushNotification()
		{
#if UNITY_EDITOR
#	if AND_PUSH
			return new AndroidPushNotification();
#	else
			return new PHPushNotification();				
#	endif
#elif UNITY_ANDROID
			return new AndroidPushNotification();
#else
			return new PHPushNotification();				
#endif
		}

		public static IAppShare GetAppShare()
		{
#if UNITY_EDITOR
#	if AND_FREE_REWARDS
			return new AndroidShare();
#	else
			return new PHShare();				
#	endif
#elif UNITY_ANDROID
			return new AndroidShare();
#elif UNITY_IPHONE
			return new iOSShare();			
#else
			return new PHShare();				
#endif
		}
		
		public static IMessageBox GetMessageBox()
		{
#if UNITY_EDITOR
#	if AND_SHARE
			return new AndroidMessageBox();
#	else
			return new PHMessageBox();				
#	endif
#elif UNITY_ANDROID
			return new AndroidMessageBox();
#elif UNITY_IPHONE
			return new iOSMessageBox();			
#else
			return new PHMessageBox();				
#endif
		}
	}
}
