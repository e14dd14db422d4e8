/*
 * Schedules video clips by tag and fronts a static wrapper around the PlayClips SDK. StaticInit
 * must run before any static wrapper method, since each of them dereferences playClipsWrapper.
 * Awake registers the singleton and creates a media player for the platform. PlayClip only records
 * a request: a forced tag, or the highest-priority tag while the player is ready. LateUpdate then
 * picks one, clears it and loads its path when clips are enabled. The player's OnEnd event stamps
 * the end time that enforces a gap between clips.
 */
using System.Collections;
using PlayClipsSDKNameSpace;
using UnityEngine;

namespace SynoRo
{
	public class PlayClipsManager : MonoBehaviour {
		
		/// <summary>
		/// Set in Awake, and PlayClip calls through it, so PlayClip needs an instance that has
		/// already run Awake.
		/// </summary>
		private static PlayClipsManager m_uniqueInstance;
		private IMediaPlayerCtrl m_mediaPlayer;
		
		private string m_playclipTag = string.Empty;
		/// <summary>
		/// -1 is below any non-negative priority, so the first request after a reset wins; it is
		/// reset again when a clip is chosen.
		/// </summary>
		private float m_priority = -1;
		private string m_forcedPlayclipTag = string.Empty;
		
		//time between clips
		private float m_timeBetweenClips = 1.0f;
		/// <summary>
		/// Far in the past, so IsReady does not wait on the gap before the first clip has ended.
		/// </summary>
		private float m_endClipTime = -99999.0f;

		static IPlayClipsWrapper playClipsWrapper;
		
		public static void StaticInit()
		{
			playClipsWrapper = InitPlayClipSDK();
		}

		void Awake() {	
			m_uniqueInstance = this;
			CreateMediaPlayer();
			
			// Replaces the 1.0 default with the configured gap in seconds.
			m_timeBetweenClips = FENVEVEX.Config.GetFloat("Playclips", "WaitTime");
		}
		
		void CreateMediaPlayer(){
			if(Application.platform == RuntimePlatform.Android){
				m_mediaPlayer = gameObject.AddComponent<HYMediaPlayerCtrlAndroid>();
			}else if(Application.platform == RuntimePlatform.IPhonePlayer){
				m_mediaPlayer = gameObject.AddComponent<HYMediaPlayerCtrliOS>();
			}else{
				m_mediaPlayer = gameObject.AddComponent<MediaPlayerCtrl>();
			}
		}
		
		void Start() {
			m_mediaPlayer.OnEnd += EndClipTimestamp;
		}
		
		void EndClipTimestamp(){
			m_endClipTime=Time.time;
		}
		
		public bool IsReady(){
			// Example: with a gap of 1.0 and a clip that ended at 10.0, the manager is ready from
			// Time.time 11.0 on, provided nothing is playing.
			return (!m_mediaPlayer.isPlayingClip() && (Time.time - m_endClipTime) >= m_timeBetweenClips);
		}
		public bool IsPlaying (){
			return m_mediaPlayer.isPlayingClip();
		}
		
		public static void PlayClip(string tag, float priority, bool forced=false){
			m_uniqueInstance.DoPlayClip(tag, priority, forced);
		}
		
		void DoPlayClip(string tag, float priority, bool forced=false){
			// A forced tag bypasses readiness and priority and replaces any earlier forced tag.
			if(forced){
				m_forcedPlayclipTag = tag;
			}else if(IsReady()){
				// Strictly greater, so an equal priority keeps the earlier tag.
				if(priority > m_priority){
					m_playclipTag = tag;
					m_priority = priority;
				}
			}
		}
		
		void LateUpdate() {
			string chosenTag = string.Empty;
			// Forced tags take precedence and wait only for playback to stop, not for the gap;
			// while one is pending, the normal request stays queued.
			if(!string.IsNullOrEmpty(m_forcedPlayclipTag)){
				if(!IsPlaying()){
					chosenTag = m_forcedPlayclipTag;
					m_forcedPlayclipTag = string.Empty;
				}
			}else if (!string.IsNullOrEmpty(m_playclipTag) && IsReady()) {
				chosenTag = m_playclipTag;
				m_playclipTag = string.Empty;
				m_priority = -1.0f;
			}
			
			// With clips disabled, the chosen tag is still cleared and dropped.
			if (!string.IsNullOrEmpty(chosenTag) && PersistentData.PlayClipsEnabled) {
				var pathToPlayClip = playClipsWrapper.GetPlayClipPathByTag(chosenTag);
				m_mediaPlayer.Load(pathToPlayClip);
			}
		}
		
		public static IEnumerator DownLoadAll(){
			yield return FENVEVEX.HYRoot.StartCo(playClipsWrapper.DownloadAll());
		}
		
		public static IEnumerator DownloadMedias ( string[] medias , string gameid , bool bRetry = false ){
			yield return FENVEVEX.HYRoot.StartCo(playClipsWrapper.CoDownloadMedias(medias , playClipsWrapper.GetChannelName(gameid) , bRetry));
		}
		
		protected static IPlayClipsWrapper InitPlayClipSDK () {
			string apiEnvironment = FENVEVEX.Config.GetString(FENVEVEX.Config.platformString , "PlayClipsEnvironment");
			
			SynoRoRoot.playClipsSdk.Initialize(apiEnvironment);
			
			// Local bundles need both a test build and the config flag; both wrappers receive the
			// same SDK instance.
			bool useLocalBundles = FENVEVEX.HYRoot.IsTestBuild && FENVEVEX.Config.GetBool(FENVEVEX.Config.platformString , "UseLocalBundles");
			if(useLocalBundles){
				return new AndroidLocalPlayclipsWrapper(SynoRoRoot.playClipsSdk);
			}
			return new AndroidPlayClipsWrapper(SynoRoRoot.playClipsSdk);
		}

		public static void ClearGameMedias ( string gameID )
		{
			playClipsWrapper.ClearAllMediasByGameID(gameID);
		}

		public static string GetSharedBDPath()
		{
			return playClipsWrapper.GetSharedBDPath();
		}
		
		public static string GetThemePathByActiveLevel(int level)
		{
			return playClipsWrapper.GetThemePathByActiveLevel(level);
		}

		public static string GetMainPath()
		{
			return playClipsWrapper.GetMainPath();
		}
		
		public static string GetFullBDPath()
		{
			return playClipsWrapper.GetFullBDPath();
		}
		
		public static string GetLiteBDPath()
		{
			return playClipsWrapper.GetLiteBDPath();
		}
		
		public static string GetScenesPath()
		{
			return playClipsWrapper.GetScenesPath();
		}
		
		public static string GetAssetPathLite(string assetName)
		{
			return playClipsWrapper.GetAssetPathLite(assetName);
		}
		
		public static string GetMediaPath(string medianame, string channel)
		{
			return playClipsWrapper.GetMediaPath(medianame, channel);
		}
		
		public static void SendInstall(){
			playClipsWrapper.SendInstall();
		}
		
		public static void SendSession(){
			playClipsWrapper.SendSession();
		}
		
		public static void SendActivation(string gameID){
			playClipsWrapper.SendActivation(gameID);
		}


		public static PlayClipsManager Instance{ get{ return m_uniqueInstance;} }

		public static IPlayClipsWrapper PlayClipsWrapper{ get{ return playClipsWrapper;} }


	}
}

namespace PlayClipsSDKNameSpace{
	public class MediaRequestInfo {
		public string appId;
		public string language;
		public string appVersion;
		public string channel;
		public MediaQuality quality;
	}
}
