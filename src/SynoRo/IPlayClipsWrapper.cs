/*
 * Base class for the PlayClips wrappers. It keeps the SDK wrapper, builds request descriptors, and
 * derives channel names from Config, the demo flag and the platform. Subclasses supply the actual
 * downloads and path lookups. DownloadAll drives the startup sequence in a fixed order: shared
 * bundle, then the lite bundle for non-full games, then the game bundle, then "session1" with
 * retry. After these it saves, optionally starts "session2" in the background, and cleans old
 * media on both channels. Each step waits for the one before it, and the progress spinner advances
 * between steps.
 */
using UnityEngine;
using System.Collections;
using FENVEVEX;
using System.Diagnostics;

namespace SynoRo
{
	public abstract class IPlayClipsWrapper {

		protected const string SHARED_CHANNEL = "channel_brinetro";
		protected const string APP_ID = "uandco";

		/// <summary>
		/// Set once by the constructor and used by every subclass for all SDK calls.
		/// </summary>
		protected PlayclipsSdkWrapper playClipsSDK;

		public IPlayClipsWrapper(PlayclipsSdkWrapper sdkWrapper){
			playClipsSDK = sdkWrapper;
		}


		/// <summary>
		/// A null or empty channel falls back to the current game's channel, so
		/// DownloadGroup("session1", "", true) loads session1 from that channel with retries. The
		/// caller waits until the subclass coroutine finishes.
		/// </summary>
		public IEnumerator DownloadGroup(string group, string channel="", bool retry = false){
			if(string.IsNullOrEmpty(channel)){
				channel = GetChannelName();
			}
			yield return HYRoot.StartCo(CoDownloadGroup(group, channel, retry)); 
		}
		protected abstract IEnumerator CoDownloadGroup(string group, string channel, bool retry);

		public abstract IEnumerator CoDownloadMedias(string[] medias, string channel, bool retry);

		protected PlayClipsSDKNameSpace.MediaQuality GetQuality()
		{
			return PlayClipsSDKNameSpace.MediaQuality.eHighQualityType;
		}
		
		protected PlayClipsSDKNameSpace.MediaConnectionCondition GetConnection()
		{
			return PlayClipsSDKNameSpace.MediaConnectionCondition.eAsyncConnectionCondition;
		}
		
		/// <summary>
		/// Builds a new request on each call, with the fixed app id, the subclass's version string,
		/// language "es", and high quality.
		/// </summary>
		protected PlayClipsSDKNameSpace.MediaRequestInfo CreateRequest(string channel)
		{
			return new PlayClipsSDKNameSpace.MediaRequestInfo
			{
				appId = APP_ID,
				appVersion = GetPlayClipsVersion(),
				channel = channel,
				language = "es",
				quality = GetQuality()
			};
		}

		/// <summary>
		/// Starts the download sequence only after CheckInternet has run. That way the reachability
		/// check below sees its result.
		/// </summary>
		public IEnumerator DownloadAll()
		{
			yield return HYRoot.StartCo(SynoRoRoot.CheckInternet());

			bool internetConnection = UnityEngine.Application.internetReachability != NetworkReachability.NotReachable;


			// Si está el internet activado o no estrán descargados los playclips empiezo proceso de descarga
			if(internetConnection || !PersistentData.IsSharedBundleDownloaded || !PersistentData.IsGameBundleDownloaded || !PersistentData.IsMediaBundleDownloaded)
			{
				UIActions.SetSpinnerProgress(0, Localization.GetString("_LOADING_BAR_00"));
				yield return HYRoot.StartCo(SynoRoRoot.CheckForceInternet());
				// Started without being waited on, so the slow-connection check runs alongside the
				// downloads. It is stopped after cleanup.
				var timeoutCo = HYRoot.StartCo(SynoRoRoot.CoSlowConnectionCheck());
				UIActions.SetSpinnerProgress(0.02f, Localization.GetString("_LOADING_BAR_01"));
				
				yield return HYRoot.StartCo(DownLoadSharedBundle());
				// Also set in the subclass bundle coroutines. Setting it here marks the bundle as
				// present for every subclass.
				PersistentData.IsSharedBundleDownloaded = true;
				UIActions.SetSpinnerProgress(0.3f, Localization.GetString("_LOADING_BAR_02"));

				if(!SynoRoRoot.IsFullGame){
					yield return HYRoot.StartCo(DownLoadSharedLiteBundle());
				}
				
				yield return HYRoot.StartCo(DownLoadGameBundle());
				PersistentData.IsGameBundleDownloaded = true;
				UIActions.SetSpinnerProgress(0.4f, Localization.GetString("_LOADING_BAR_03"));

				// session1 is awaited with retry on, so the media flag and Save below happen only
				// after it loads without errors.
				yield return HYRoot.StartCo(DownloadGroup("session1","", true));
				
				PersistentData.IsMediaBundleDownloaded = true;
				PersistentData.Save();

				if(PersistentData.IsPremium){
					// Not yielded and not retried, so DownloadAll goes on to cleanup while
					// session2 is still downloading.
					HYRoot.StartCo(DownloadGroup("session2", "", false));
				}

				// Removes old media from both the game channel and the shared channel.
				ClearOldMediasByChannel(GetChannelName());
				ClearOldMediasByChannel(GetSharedChannelName());
				HYRoot.StopCo(timeoutCo);
				UIActions.SetSpinnerProgress(0.4f, Localization.GetString("_LOADING_BAR_04"));
			}
		}

		public abstract IEnumerator DownLoadSharedBundle();
		
		public abstract IEnumerator DownLoadSharedLiteBundle();
		
		public abstract IEnumerator DownLoadGameBundle();

		public abstract string GetPlayClipPathByTag(string tag);

		/// <summary>
		/// Resolves the channel for the given game ID and then removes all of its media.
		/// </summary>
		public void ClearAllMediasByGameID(string gameID)
		{
			ClearAllMediasByChannel(GetChannelName(gameID));
		}

		public void ClearAllMediasByChannel(string channel)
		{
			// Cleaning runs only on iPhone or Android players. On any other platform both clear
			// methods do nothing.
			if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android){
				playClipsSDK.clean(CreateRequest(channel),null , PlayClipsSDKNameSpace.MediaCleanCondition.eAllCleanCondition);
			}
		}

		public void ClearOldMediasByChannel(string channel)
		{
			if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android){
				playClipsSDK.clean(CreateRequest(channel),null , PlayClipsSDKNameSpace.MediaCleanCondition.eOldCleanCondition);
			}
		}

		public abstract string GetPlayClipsVersion();

		/// <summary>
		/// The theme number is zero-padded to two digits: theme 3 gives "theme.03", and theme 12
		/// gives "theme.12".
		/// </summary>
		public string GetThemeName(int level)
		{
			var theme = SynoRoRoot.GetThemeByLevel(level);
			return string.Format("theme.{0:D2}", theme);
		}

		public string GetThemePathByActiveLevel(int level){
		
			var themeName = GetThemeName(level);
			// On Android, theme 3 resolves to the asset "theme.03_android" in the current game's
			// channel. The subclass decides which channel is really used.
			return GetThemePath(themeName + GetPlatformString(), GetChannelName(SynoRoRoot.GameID));
		}

		/// <summary>
		/// Returns "_demo" for demo builds and an empty string otherwise, since both the test
		/// branch and the production branch add nothing.
		/// </summary>
		protected string GetSuffixForCurrentBuild()
		{
			string suffix = string.Empty;
			if(UserSettings.m_isDemo){
				suffix += "_demo";
			}else if (HYRoot.IsTestBuild) {
				//PlayClips activos contra staging
				suffix += "";
			} else {
				//PlayClips activos contra Pro					
				suffix += "";
			}
			return suffix;
		}

		/// <summary>
		/// In the editor the game ID comes back unchanged, even if it is null. Elsewhere, a null ID
		/// becomes the current game. The upper-cased ID is looked up in the "Chapters" section of
		/// Config, and then "_demo" or the platform's configured suffix is appended.
		/// </summary>
		public string GetChannelName(string gameID = null)
		{
			if (Application.isEditor){
				return gameID;
			}
			if(gameID == null){
				gameID = SynoRoRoot.GameID;
			}

			string channel = Config.GetString("Chapters", gameID.ToUpper());
			string suffix = null;
			if(UserSettings.m_isDemo){
				suffix = "_demo";
			}else{
				suffix = Config.GetString(Config.platformString, "PlayClipsChannelSufix");
			}
			return channel + suffix;
		}

		public abstract string GetSharedBDPath();
		public abstract string GetLiteBDPath();
		/// <summary>
		/// The editor and any platform other than Android or iPhone get an empty suffix, so asset
		/// names stay bare there.
		/// </summary>
		public string GetPlatformString(){
			if ((UnityEngine.Application.isEditor)){
				return string.Empty;
			}
			if (UnityEngine.Application.platform == RuntimePlatform.Android) {
				return "_android";
			} else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) {
				return "_ios";
			}
			return string.Empty;

		}

		public abstract string GetAssetPathLite(string assetName);

		public string GetFullBDPath()
		{
			// Asset names are built as a base name plus the platform suffix, here for example
			// "gamedb_ios" on iPhone, and looked up in the current game's channel.
			return GetAssetPath("gamedb" + GetPlatformString(), GetChannelName(SynoRoRoot.GameID));
		}

		public string GetScenesPath()
		{
			return GetAssetPath("scenes2" + GetPlatformString(), GetChannelName(SynoRoRoot.GameID));
		}
		public string GetMainPath()
		{
			return GetAssetPath("main" + GetPlatformString(), GetChannelName(SynoRoRoot.GameID));
		}

		//Comparte canal con bundle
		public string GetSharedChannelName()
		{
			string suffix = null;
			// Demo builds look up the Chapters entry with the game ID as is and lower-case the
			// result. This gives a per-game "_demo" channel instead of the shared constant.
			if (UserSettings.m_isDemo){
				var id = Config.GetString("Chapters", SynoRoRoot.GameID).ToLower();
				suffix = "_demo";
				return id + suffix;
			}else if (!UnityEngine.Application.isEditor){
				suffix = Config.GetString(Config.platformString, "PlayClipsChannelSufix");
			}
			// In the editor, suffix stays null, and concatenation leaves just the shared channel
			// constant.
			return SHARED_CHANNEL + suffix;
		}

		protected abstract string GetAssetPath(string assetName, string channel);
		/// <summary>
		/// Public access to the protected GetAssetPath, with the caller choosing the channel.
		/// </summary>
		public string GetMediaPath(string medianame, string channel)
		{
			return GetAssetPath(medianame, channel);
		}

		protected abstract string GetThemePath(string assetName, string channel);

		/// <summary>
		/// Calls to this method are removed at compile time unless TEST_BUILD is defined. For each
		/// key in the download status, it checks whether that key is downloaded or was downloaded
		/// before, and resolves its path in the given channel.
		/// </summary>
		[Conditional("TEST_BUILD")]
		public void CheckDownloadStatus(string id, string channel)
		{
			var result = playClipsSDK.getDownloadStatus(id);
			
			foreach (var key in result.Keys)
			{
				var status = result[key];
				
				bool downloaded = status == PlayClipsSDKNameSpace.DownloadStatus.eDownloaded ||
					status == PlayClipsSDKNameSpace.DownloadStatus.ePreviously_downloaded;

				var path = GetMediaPath(key, channel);
				if(downloaded){
					continue;
				}
			}


		}

		public void SendInstall()
		{
			playClipsSDK.sendInstall(APP_ID, GetPlayClipsVersion());
		}
		
		public void SendSession()
		{
			// Reports a session for the current game's channel only.
			playClipsSDK.sendSession(APP_ID, GetPlayClipsVersion(), new string[]{GetChannelName()});
		}
		
		public void SendActivation(string gameID)
		{
			// Reports activation for the channel of the given game ID, with the two trailing
			// arguments empty.
			playClipsSDK.sendActivation(APP_ID, GetPlayClipsVersion(), new string[]{GetChannelName(gameID)}, string.Empty, string.Empty);
		}

		public abstract string GetProvider ();
	}
}
