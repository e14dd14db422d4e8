using UnityEngine;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using PlayClipsSDKNameSpace;

public class PlayclipsSdkWrapper : MonoBehaviour {

	private string ENVIRONMENT = "production";

	//DELIMITERS
	private const string SEPARATOR = "|";
	private const string CHANNEL_SEPARATOR = ",";
	
	//EVENT TYPES
	private const string INSTALL = "INSTALL";
	private const string ACTIVATION = "ACTIVATION";
	private const string SESSION = "SESSION";
	
	private const string VALUEKEYSEPARATOR = ":";
	private const string UNIQUE_KEY_VALUE_SEPARATOR = "#&";
	private const string UNIQUE_VALUE_SEPARATOR = "¬/";
	#region Native Bridge
#if UNITY_IOS
	/**
	 *  Initialize the SDK
	 * @param {string} environment The environment. Two possible values: "production" and "staging". Any other value will be treated as "production"
	 * @return {int} An integer with the version of the sdk
	 */
	[DllImport("__Internal")]
	private static extern int _Initialize (string environment);
	
	[DllImport("__Internal")]
	private static extern void _SendEvent (string eventData, string type);

	[DllImport("__Internal")]
	private static extern string _LoadMedias (string medias, string requestInfo, int mediaConnectionCondition);
	
	[DllImport("__Internal")]
	private static extern string _LoadGroups (string medias, string requestInfo, int mediaConnectionCondition);

	[DllImport("__Internal")]
	private static extern void _Pause (string loadId);

	[DllImport("__Internal")]
	private static extern void _Resume (string loadId);
		
	[DllImport("__Internal")]
	private static extern void _Cancel (string loadId);
	
	[DllImport("__Internal")]
	private static extern int _IsComplete (string loadId);

	[DllImport("__Internal")]
	private static extern int _HasErrors (string loadId);

	[DllImport("__Internal")]
	private static extern string _GetPathForMedias (string medias, string requestInfo);

	[DllImport("__Internal")]
	private static extern string _GetPathForTags(string mandatory, string requestInfo, string optional, string blacklist, string groups, bool ranking);
	
	[DllImport("__Internal")]
	private static extern string _GetDownloadStatus (string loadId);
	
	[DllImport("__Internal")]
	private static extern void _CleanMedias (string medias, string requestInfo, int cleanCondition);

	
#endif

	private AndroidJavaObject sdkManager;
	
	#endregion



	#region Initialization
	/**
	 * Initialize the SDK
	 * @param {string} The environment to use. Possible values: "production" and "staging". Any other value is treated as "production"
	 */
	public void Initialize(string environment){
		ENVIRONMENT = environment;
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			_Initialize (ENVIRONMENT);
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			if(sdkManager == null){
				using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
					using(AndroidJavaClass jp = new AndroidJavaClass("com.playclips.sdk.SDK")){
						if(jp != null){
							sdkManager = jp.CallStatic<AndroidJavaObject>("getInstance");
							sdkManager.Call("InitWithContext", new object[] {jo, getEnvironment(ENVIRONMENT)});
							
						}
					}
				}
			}
			
		}
	}
	#endregion

	#region Sessions
	/**
	 * Send an Intall event. This event should be sent one time the first time the app is opened
	 * @param {string} appId The SDK appId
	 * @param {string} appVersion Version of the app, as appears on the App Store
	 */
	public void sendInstall(string appId, string appVersion){
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			string dataString = appId+SEPARATOR+appVersion;
			_SendEvent(dataString, INSTALL);
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			AndroidJavaObject installEvent = new AndroidJavaObject("com.playclips.sdk.stats.events.Install", new object[]{appId, float.Parse(appVersion.Replace(",","."), System.Globalization.CultureInfo.InvariantCulture)});
			if(sdkManager != null){
				sdkManager.Call("sendInstall", new object[]{installEvent});
			}
		}
	}
	
	/**
	 * Send an Activation event. Should be sent when a user gets into the game. User might opt to re-start the app, and in that case another activation should be sent
	 * @param {string} appId  The SDK appId
	 * @param {string} appVersion Version of the app, as appears on the App Store
	 * @param {string} channel Array of channels configured for the user
	 * @param {string} p1 Additional custom data to be sent
	 * @param {string} p2 Additional custom data to be sent
	 */
	public void sendActivation(string appId, string appVersion, string[] channel, string p1, string p2){
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			string dataString = appId+SEPARATOR+appVersion+SEPARATOR+string.Join(CHANNEL_SEPARATOR, channel)+SEPARATOR+p1+SEPARATOR+p2;
			_SendEvent(dataString, ACTIVATION);
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			AndroidJavaObject installEvent = new AndroidJavaObject("com.playclips.sdk.stats.events.Activation", new object[]{appId, channel, float.Parse(appVersion.Replace(",","."), System.Globalization.CultureInfo.InvariantCulture), p1, p2});
			if(sdkManager != null){
				sdkManager.Call("sendActivation", new object[]{installEvent});
			}
		}
	}
	
	/**
	 * Send a session event. Should be sent every time the user gets into the app.
	 * @param {string} appId The SDK appId
	 * @param {string} appVersion Version of the app, as appears on the App Store
	 * @param {string} channel  Array of channels configured for the user
	 */
	public void sendSession(string appId, string appVersion, string[] channel){
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			string dataString = appId+SEPARATOR+appVersion+SEPARATOR+string.Join(CHANNEL_SEPARATOR, channel);
			_SendEvent(dataString, SESSION);
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			AndroidJavaObject installEvent = new AndroidJavaObject("com.playclips.sdk.stats.events.Session", new object[]{appId, channel, float.Parse(appVersion.Replace(",","."), System.Globalization.CultureInfo.InvariantCulture)});
			if(sdkManager != null){
				sdkManager.Call("sendSession", new object[]{installEvent});
			}
			
		}
	}

	#endregion

	#region MediaSDK


	/**
	 * Initialize the Media SDK
	 * @return {int} Media SDK version (integer representation)
	 */
	public int initializeMediaSDK(){
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			return _Initialize (ENVIRONMENT);
			#endif
		}
		
		return 0;
	}

	#region Download
	/**
	 * Download an array of medias
	 * @param {PlayClipsSDKNameSpace.MediaRequestInfo} requestInfo  Information needed for the download. Read server API for more info
	 * @param {PlayClipsSDKNameSpace.MediaConnectionCondition} connectionCondition  Sets the network connection type allowed. Can be wifi only or both.
	 * @param {string[]} medias  Media Ids to download. These are the tags
	 * @return {string} loadId to control the download and check its status
	 */
	public string loadMedias(PlayClipsSDKNameSpace.MediaRequestInfo requestInfo, PlayClipsSDKNameSpace.MediaConnectionCondition connectionCondition, string[] medias){
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			string mediasString = marshalStringArray(medias);
			string requestInfoString = marshalMediaRequestInfo(requestInfo);
			return _LoadMedias (mediasString, requestInfoString, (int)connectionCondition);
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			
			AndroidJavaObject loadInfo = new AndroidJavaObject("com.playclips.sdk.media.RequestInfo", new System.Object[] {requestInfo.appId, requestInfo.appVersion, requestInfo.channel, requestInfo.language, getQuality(requestInfo.quality)});
			if(sdkManager != null){
				
				AndroidJavaObject downloadStatus = sdkManager.Call<AndroidJavaObject>("load", new object[]{loadInfo, getLoadCondition(connectionCondition), medias});
				string loadId = downloadStatus.Call<string>("getLoadId");
				return loadId;
			}
			
		}
		
		return null;
	}
	
	/**
	 * Download medias by groups
	 * @param {PlayClipsSDKNameSpace.MediaRequestInfo} requestInfo  Information needed for the download. Read server API for more info
	 * @param {PlayClipsSDKNameSpace.MediaConnectionCondition} connectionCondition  Sets the network connection type allowed. Can be wifi only or both.
	 * @param {string[]} medias  Group Ids to download. These are the group_signal_tags
	 * @return {string} loadId to control the download and check its status
	 */
	public string loadGroups(PlayClipsSDKNameSpace.MediaRequestInfo requestInfo, PlayClipsSDKNameSpace.MediaConnectionCondition connectionCondition, string[] groups){
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			string mediasString = marshalStringArray(groups);
			string requestInfoString = marshalMediaRequestInfo(requestInfo);
			return _LoadGroups (mediasString, requestInfoString, (int)connectionCondition);
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			
			AndroidJavaObject loadInfo = new AndroidJavaObject("com.playclips.sdk.media.RequestInfo", new System.Object[] {requestInfo.appId, requestInfo.appVersion, requestInfo.channel, requestInfo.language, getQuality(requestInfo.quality)});
			if(sdkManager != null){
				
				AndroidJavaObject downloadStatus = sdkManager.Call<AndroidJavaObject>("loadByGroups", new object[]{loadInfo, getLoadCondition(connectionCondition), groups});
				string loadId = downloadStatus.Call<string>("getLoadId");
				return loadId;
			}
			
		}
		
		return null;
	}

	/**
	 * Pause the download
	 * @param {string} loadId  Id of the load you want to pause
	 */
	public void pauseDownload(string loadId){
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			_Pause (loadId);
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			if(sdkManager != null){
				sdkManager.Call("pause", new object[]{loadId});
			}
			
		}
	}

	/**
	 * Resume a pending donwload
	 * @param {string} loadId  Id of the load you want to resume
	 */
	public void resumeDownload(string loadId){
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			_Resume (loadId);
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			if(sdkManager != null){
				sdkManager.Call("resume", new object[]{loadId});
			}
			
		}
	}

	/**
	 * Cancel a download
	 * @param {string} loadId  Id of the load you want to cancel
	 */
	public void cancelDownload(string loadId){
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			_Cancel (loadId);
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			if(sdkManager != null){
				sdkManager.Call("cancel", new object[]{loadId});
			}
			
		}
	}

	/**
	 * Check if a load has finished
	 * @param {string} loadId
	 * @return {bool} True if the load is complete. It might have errors or not.
	 */
	public bool isComplete(string loadId){
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			int result = _IsComplete (loadId);
			return (result != 0);
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			if(sdkManager != null){
				bool returnResult = sdkManager.Call<bool>("isComplete", new object[]{loadId});
				return returnResult;
			}
			
		}
		
		return false;
	}

	/**
	 * Check if a load has errors or not
	 * @param {string} loadId
	 * @return {bool} True if the download has finished with errors. If this method is true, the file specified in loadId is not available to use
	 */
	public bool hasErrors(string loadId){
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			int result = _HasErrors (loadId);
			return (result != 0);
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			if(sdkManager != null){
				bool returnResult = sdkManager.Call<bool>("hasErrors", new object[]{loadId});
				return returnResult;
			}
		}
		
		return false;
	}
	#endregion

	#region Media Resources
	/**
	 * Get the path for an array of medias
	 * @param {PlayClipsSDKNameSpace.MediaRequestInfo} requestInfo  Information needed for the download. Read server API for more info
	 * @param {string[]} medias Media Ids to get. These are the tags
	 * @return {IDictionary<string,string>} Dictionary of key-values, with the requested medias as keys, and the paths as values
	 */
	public Dictionary<string,string> getPath(PlayClipsSDKNameSpace.MediaRequestInfo requestInfo, string[] medias){
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			string mediasString = marshalStringArray(medias);
			string requestInfoString = marshalMediaRequestInfo(requestInfo);
			Dictionary<string,string> dictionary = new Dictionary<string, string>();
			
			string result = _GetPathForMedias (mediasString, requestInfoString);
			
			string[] pairSeparator = {SEPARATOR};
			string[] rows = result.Split(pairSeparator, System.StringSplitOptions.RemoveEmptyEntries);
			
			foreach(string pair in rows){
				string[] values = pair.Split(VALUEKEYSEPARATOR.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
				
				if(values.Length == 2){
					dictionary.Add(values[0], values[1]);
				}
			}
			return dictionary;
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			AndroidJavaObject jRequestInfo = new AndroidJavaObject("com.playclips.sdk.media.RequestInfo", new System.Object[] {requestInfo.appId, requestInfo.appVersion, requestInfo.channel, requestInfo.language, getQuality(requestInfo.quality)});
			if(sdkManager != null){
				AndroidJavaObject pathMap = sdkManager.Call<AndroidJavaObject>("getPath", new object[]{jRequestInfo,medias});
				Dictionary<string,string> dictionary = new Dictionary<string, string>();
				foreach(string key in medias){
					bool exists = pathMap.Call<bool>("containsKey", new object[]{key});
					if(exists){
						string tempPath = pathMap.Call<string>("get", new object[]{key});
						dictionary.Add(key, tempPath);
					}
				}
				
				return dictionary;
			}
		}
		
		
		return null;
	}
	
	/**
	 * Get the path of a video given a number of tags. This method is a very important piece of the SDK. We relay on the concept of tags and groups. Give the group and the tags you want, and we will give you a playclip.
	 * @param {PlayClipsSDKNameSpace.MediaRequestInfo} requestInfo Request info. Channels and appId.
	 * @param {Dictionary<string, int>} mandatory Array of tags that the PlayClip MUST have to be a valid playclip
	 * @param {Dictionary<string, int>} optional Array of tags that the PlayClip should have, but if it doesn't have them it also might be valid
	 * @param {string[]} blacklist List of all the PlayClips that must not be considered
	 * @param {string[]} groups List of groups to search in
	 * @param {bool} ranking Whether to do ponderation with the result or not. In the map server we must turn of ponderation and show random results, for optimization reasons
	 * @return {IDictionary<string, string>} Dictionary of key values with the requested tags as key, and the path in the filesystem and the media id as value
	 */
	public Dictionary<string,string> getPathByTags(PlayClipsSDKNameSpace.MediaRequestInfo requestInfo, Dictionary<string, int> mandatory, Dictionary<string, int> optional, string[] blacklist, string[] groups, bool ranking){
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			string blackListString = marshalStringArray(blacklist);
			string groupString = marshalStringArray(groups);
			string requestInfoString = marshalMediaRequestInfo(requestInfo);
			
			Dictionary<string,string> dictionary = new Dictionary<string, string>();
			
			string mandatoryString = string.Empty;
			foreach(KeyValuePair<string,int> keyValue in mandatory){
				
				if(keyValue.Key != null){
					mandatoryString += keyValue.Key + UNIQUE_KEY_VALUE_SEPARATOR + keyValue.Value + UNIQUE_VALUE_SEPARATOR;
				}
				
			}
			if(string.Empty != mandatoryString){
				mandatoryString = mandatoryString.Substring(0, mandatoryString.Length - UNIQUE_VALUE_SEPARATOR.Length);
			}
			
			string optionalString = string.Empty;
			foreach(KeyValuePair<string,int> keyValue in optional){
				
				if(keyValue.Key != null){
					optionalString += keyValue.Key + UNIQUE_KEY_VALUE_SEPARATOR + keyValue.Value + UNIQUE_VALUE_SEPARATOR;
				}
				
			}
			if(string.Empty != optionalString){
				optionalString = optionalString.Substring(0, optionalString.Length - UNIQUE_VALUE_SEPARATOR.Length);
			}
			
			string result = _GetPathForTags (mandatoryString, requestInfoString, optionalString, blackListString, groupString, ranking);
			
			string[] pairSeparator = {SEPARATOR};
			string[] rows = result.Split(pairSeparator, System.StringSplitOptions.RemoveEmptyEntries);
			
			foreach(string pair in rows){
				string[] values = pair.Split(VALUEKEYSEPARATOR.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
				
				if(values.Length == 2){
					dictionary.Add(values[0], values[1]);
				}
			}
			return dictionary;
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			
			string mandatoryString = string.Empty;
			foreach(KeyValuePair<string,int> keyValue in mandatory){
				
				if(keyValue.Key != null){
					mandatoryString += keyValue.Key + UNIQUE_KEY_VALUE_SEPARATOR + keyValue.Value + UNIQUE_VALUE_SEPARATOR;
				}
				
			}
			if(string.Empty != mandatoryString){
				mandatoryString = mandatoryString.Substring(0, mandatoryString.Length - UNIQUE_VALUE_SEPARATOR.Length);
			}
			
			string optionalString = string.Empty;
			foreach(KeyValuePair<string,int> keyValue in optional){
				
				if(keyValue.Key != null){
					optionalString += keyValue.Key + UNIQUE_KEY_VALUE_SEPARATOR + keyValue.Value + UNIQUE_VALUE_SEPARATOR;
				}
				
			}
			if(string.Empty != optionalString){
				optionalString = optionalString.Substring(0, optionalString.Length - UNIQUE_VALUE_SEPARATOR.Length);
			}
			
			AndroidJavaObject jRequestInfo = new AndroidJavaObject("com.playclips.sdk.media.RequestInfo", new System.Object[] {requestInfo.appId, requestInfo.appVersion, requestInfo.channel, requestInfo.language, getQuality(requestInfo.quality)});
			if(sdkManager != null){
				string metadataMap = sdkManager.Call<string>("getPathByTagsString", new object[]{jRequestInfo,mandatoryString,optionalString,blacklist,groups,ranking});
				Dictionary<string,string> dictionary = new Dictionary<string, string>();
				
				string[] rows = metadataMap.Split(SEPARATOR.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
				
				foreach(string pair in rows){
					string[] values = pair.Split(VALUEKEYSEPARATOR.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
					
					if(values.Length == 2){
						dictionary.Add(values[0], values[1]);
					}
				}
				
				return dictionary;
				
			}
		}
		
		
		return null;
	}
	
	/**
	 * Get the download status of a given loadId. Calling this function would be slow and expensive so use wisely
	 * @param {string} loadId Id for the download
	 * @return {IDictionary<string, PlayClipsSDKNameSpace.DownloadStatus>} A map of all the medias downloaded in that particular loadId, with the medias as keys and the status of the download as value
	 * @see PlayClipsSDKNameSpace.DownloadStatus
	 */
	public Dictionary<string, PlayClipsSDKNameSpace.DownloadStatus> getDownloadStatus(string loadId){
	
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			Dictionary<string,DownloadStatus> dictionary = new Dictionary<string, DownloadStatus>();
			string result = _GetDownloadStatus (loadId);
			string[] pairSeparator = {SEPARATOR};
			string[] rows = result.Split(pairSeparator, System.StringSplitOptions.RemoveEmptyEntries);
			
			foreach(string pair in rows){
				string[] values = pair.Split(VALUEKEYSEPARATOR.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
				if(values.Length == 2){
					dictionary.Add(values[0], getDownloadStatusFromString(values[1]));
				}
			}
			return dictionary;
			#endif
		} else {
			if(sdkManager != null){
				string metadataMap = sdkManager.Call<string>("getDownloadStatusString", new object[]{loadId});
				Dictionary<string,PlayClipsSDKNameSpace.DownloadStatus> dictionary = new Dictionary<string, PlayClipsSDKNameSpace.DownloadStatus>();
				
				string[] rows = metadataMap.Split(SEPARATOR.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
				
				foreach(string pair in rows){
					string[] values = pair.Split(VALUEKEYSEPARATOR.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
					
					if(values.Length == 2){
						dictionary.Add(values[0], getDownloadStatusFromString(values[1]));
					}
				}
				
				return dictionary;
			}
		}
		
		
		return null;
	}

	/**
	 * Clean a number of medias
	 * @param {PlayClipsSDKNameSpace.MediaRequestInfo} requestInfo
	 * @param {string[]} medias Medias to clean
	 * @param {PlayClipsSDKNameSpace.MediaCleanCondition} cleanCondition Condition to clean the medias
	 */
	public void clean(PlayClipsSDKNameSpace.MediaRequestInfo requestInfo, string[] medias, PlayClipsSDKNameSpace.MediaCleanCondition cleanCondition){
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			#if UNITY_IOS
			string mediasString = marshalStringArray(medias);
			string requestInfoString = marshalMediaRequestInfo(requestInfo);
			_CleanMedias (mediasString, requestInfoString, (int) cleanCondition);
			#endif
		} else if (Application.platform == RuntimePlatform.Android) {
			AndroidJavaObject jRequestInfo = new AndroidJavaObject("com.playclips.sdk.media.RequestInfo", new System.Object[] {requestInfo.appId, requestInfo.appVersion, requestInfo.channel, requestInfo.language, getQuality(requestInfo.quality)});
			if(sdkManager != null){
				sdkManager.Call("clean", new object[]{ jRequestInfo, medias, getCleanType(cleanCondition)});
			}
		}
	}
	#endregion

	
	#endregion

	#region Utils
	/**
	 * Get the correct Quality uuid depending on the param sent
	 * @param {MediaQuality} qualityParam Possible values eHighQualityType, eMediumQualityType, eLowQualityType
	 * @return {AndroidJavaObject} The required quality uuid
	 */
	private AndroidJavaObject getQuality(PlayClipsSDKNameSpace.MediaQuality qualityParam){
		AndroidJavaClass jEnumUtil = new AndroidJavaClass("com.playclips.sdk.utils.EnumUtil");
		AndroidJavaObject quality = null;
		switch(qualityParam){
		case PlayClipsSDKNameSpace.MediaQuality.eHighQualityType:
			quality = jEnumUtil.CallStatic<AndroidJavaObject>("getHighQuality");
			break;
		case PlayClipsSDKNameSpace.MediaQuality.eMediumQualityType:
			quality = jEnumUtil.CallStatic<AndroidJavaObject>("getMediumQuality");
			break;
		case PlayClipsSDKNameSpace.MediaQuality.eLowQualityType:
			quality = jEnumUtil.CallStatic<AndroidJavaObject>("getLowQuality");
			break;
		}
		return quality;
	}
	
	/**
	 * Get the correct clean type
	 * @param {MediaCleanCondition} cleanParam Possible values eAllCleanCondition, eOldCleanCondition
	 * @return {AndroidJavaObject} The required clean type
	 */
	private AndroidJavaObject getCleanType(PlayClipsSDKNameSpace.MediaCleanCondition cleanParam){
		AndroidJavaClass jEnumUtil = new AndroidJavaClass("com.playclips.sdk.utils.EnumUtil");
		AndroidJavaObject cleanType = null;
		switch(cleanParam){
		case PlayClipsSDKNameSpace.MediaCleanCondition.eAllCleanCondition:
			cleanType = jEnumUtil.CallStatic<AndroidJavaObject>("getAllClean");
			break;
		case PlayClipsSDKNameSpace.MediaCleanCondition.eOldCleanCondition:
			cleanType = jEnumUtil.CallStatic<AndroidJavaObject>("getOldClean");
			break;
		}
		return cleanType;
	}

	/**
	 * Get the correct network condition Condition
	 * @param {MediaConnectionCondition} loadConditionParam Possible values eAsyncConnectionCondition,  eAsyncOnlyWifiConnectionCondition
	 * @return {AndroidJavaObject} The required load condition type
	 */
	private AndroidJavaObject getLoadCondition(PlayClipsSDKNameSpace.MediaConnectionCondition loadConditionParam){
		AndroidJavaClass jEnumUtil = new AndroidJavaClass("com.playclips.sdk.utils.EnumUtil");
		AndroidJavaObject loadCondition = null;
		switch(loadConditionParam){
		case PlayClipsSDKNameSpace.MediaConnectionCondition.eAsyncConnectionCondition:
			loadCondition = jEnumUtil.CallStatic<AndroidJavaObject>("get3GLoad");
			break;
		case PlayClipsSDKNameSpace.MediaConnectionCondition.eAsyncOnlyWifiConnectionCondition:
			loadCondition = jEnumUtil.CallStatic<AndroidJavaObject>("getWifiLoad");
			break;
		}
		return loadCondition;
	}

	/**
	 * Get the correct environment to init the SDK with.
	 * @param {string} environment Environment string to use. Possible values: "production", "staging". Any other value will be tread as production.
	 * @return {AndroidJavaObject} The required environment to init the SDK.
	 */
	private AndroidJavaObject getEnvironment(string environment){
		AndroidJavaClass jEnumUtil = new AndroidJavaClass("com.playclips.sdk.utils.EnumUtil");
		AndroidJavaObject environmentResult = null;
		if(environment == "staging"){
			environmentResult = jEnumUtil.CallStatic<AndroidJavaObject>("getStagingEnvironment");
		} else {
			environmentResult = jEnumUtil.CallStatic<AndroidJavaObject>("getProductionEnvironment");
		}
		return environmentResult;
	}

	/**
	 * Get the correct DownloadStatus from a string. The string is generated by the sdk.
	 * @param {string} status The status in a word. Possible values: PENDING, DOWNLOADED, ERROR, PREVIOUSLY_DOWNLOADED.
	 * @return {DownloadStatus} The correct status for the string. If an invalid string is given, eError status will be sent.
	 */
	private DownloadStatus getDownloadStatusFromString(string status){
		switch(status){
		case "PENDING": 
			return DownloadStatus.ePending;
		case "DOWNLOADED":
			return DownloadStatus.eDownloaded;
		case "ERROR":
			return DownloadStatus.eError;
		case "PREVIOUSLY_DOWNLOADED":
			return DownloadStatus.ePreviously_downloaded;
		default:
			return DownloadStatus.eError;
		}
	}
	#endregion
	
	#region Marshal
	
	/**
	 * This method converts a string array into a serie of pipe separated values that can be sent to iOS
	 */
	private static string marshalStringArray(string[] items){
		string bitStream = string.Empty;
		
		if(items != null && items.Length > 0)
		{
			int current = 0;
			
			foreach(string item in items)
			{
				bitStream += item;
				
				if(current + 1 < items.Length)
				{
					bitStream += SEPARATOR;
				}
				
				current++;
			}
			
		}
		
		return bitStream;
	}
	
	private static string marshalMediaRequestInfo(PlayClipsSDKNameSpace.MediaRequestInfo requestInfo){
		string bitStream = string.Empty;
		
		bitStream = requestInfo.appId + SEPARATOR;
		bitStream += requestInfo.appVersion + SEPARATOR;
		bitStream += requestInfo.channel + SEPARATOR;
		bitStream += requestInfo.language + SEPARATOR;
		
		string intQuality = "0";
		
		if(requestInfo.quality.ToString () == "eHighQualityType"){
			intQuality = "0";
		} else if(requestInfo.quality.ToString () == "eMediumQualityType") {
			intQuality = "1";
		} else {
			intQuality = "2";
		}
		
		bitStream += intQuality;
		
		return bitStream;
	}
	#endregion

}
