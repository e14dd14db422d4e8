/*
 * Wraps the PlayClips SDK for Android builds: it downloads content groups and media through
 * coroutines that poll the SDK each frame, and it turns asset names into local file paths. Every
 * SDK call gets a fresh request from the base class's CreateRequest, and asset names carry the
 * "_android" suffix. The bundle downloads run on either the shared channel or the current game's
 * channel. Two of them record success in PersistentData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SynoRo
{
	public class AndroidPlayClipsWrapper : IPlayClipsWrapper {
		public AndroidPlayClipsWrapper(PlayclipsSdkWrapper sdkWrapper) : base(sdkWrapper){}


		/// <summary>
		/// Each pass starts a load of this one group and waits a frame at a time until isComplete
		/// reports that load id as finished. The whole load is started again, with a new request
		/// and id, only when retry is true and hasErrors reports errors for the last id.
		/// </summary>
		protected override IEnumerator CoDownloadGroup(string group, string channel, bool retry)
		{
			string loadId = null;
			do
			{
				var requestInfo = CreateRequest(channel);
				var connection = GetConnection();
				string[] groups = { group };
				
				loadId = playClipsSDK.loadGroups(requestInfo, connection, groups);
				while (!playClipsSDK.isComplete(loadId))
				{
					yield return null;
				}
			}
			while (retry && playClipsSDK.hasErrors(loadId));
		}

		/// <summary>
		/// Works like CoDownloadGroup, but loads the given media names as passed, and retries only
		/// when retry is set.
		/// </summary>
		public override IEnumerator CoDownloadMedias(string[] medias, string channel, bool retry){
			string loadId = null;
			do
			{
				var requestInfo = CreateRequest(channel);
				var connection = GetConnection();

				loadId = playClipsSDK.loadMedias(requestInfo, connection, medias);

				while (!playClipsSDK.isComplete(loadId))
				{
					yield return null;
				}
			}
			while (retry && playClipsSDK.hasErrors(loadId));
		}

		/// <summary>
		/// Searches the current game's channel for media with this tag at weight 1, and takes the
		/// first value in the returned dictionary's enumeration order. It returns an empty string
		/// when the SDK returns null or nothing.
		/// </summary>
		public override string GetPlayClipPathByTag(string tag){
			var mylocationPath = string.Empty;
			var requestInfo = CreateRequest(GetChannelName());
			
			Dictionary<string, int> searchTags = new Dictionary<string, int>();
			searchTags.Add(tag, 1);
			
			Dictionary<string, int> excludeTags = new Dictionary<string, int>();
			excludeTags.Add(string.Empty, 1);
			
			string[] mediaFormats = { "" };
			string[] mediaNames = { };
			
			var locationPaths = playClipsSDK.getPathByTags(requestInfo, searchTags, excludeTags, mediaFormats, mediaNames, true);
			if(locationPaths != null && locationPaths.Keys.Count>0){
				foreach(var location in locationPaths.Values){
					mylocationPath = "file://"+location;
					break;
				}
			}
			return mylocationPath;
		}

		/// <summary>
		/// Unlike CoDownloadGroup, this loop has no retry flag: it reloads the shared channel's
		/// Android bundle group until hasErrors is false. Only then is the shared-bundle flag set.
		/// </summary>
		public override IEnumerator DownLoadSharedBundle()
		{
			string loadId = null;
			do {
				var requestInfo = CreateRequest (GetSharedChannelName());
				var connection = GetConnection ();
				string[] group = {"bundle_android"};
				
				loadId = playClipsSDK.loadGroups (requestInfo, connection, group);
				while (!playClipsSDK.isComplete (loadId)) {
					yield return null;
				}
			} while (playClipsSDK.hasErrors (loadId));

			PersistentData.IsSharedBundleDownloaded = true;
		}

		/// <summary>
		/// Retries the lite group on the shared channel in the same way, but records no flag on
		/// success.
		/// </summary>
		public override IEnumerator DownLoadSharedLiteBundle()
		{
			string loadId = null;
			do {
				var requestInfo = CreateRequest (GetSharedChannelName());
				var connection = GetConnection ();
				string[] group = {"bundle_lite_android"};
				
				loadId = playClipsSDK.loadGroups (requestInfo, connection, group);
				while (!playClipsSDK.isComplete (loadId)) {
					yield return null;
				}
			} while (playClipsSDK.hasErrors (loadId));
		}
		
		/// <summary>
		/// Uses the same group name as the shared bundle, but in the current game's channel, so
		/// both loads are separate.
		/// </summary>
		public override IEnumerator DownLoadGameBundle()
		{
			string loadId = null;
			do {
				var requestInfo = CreateRequest (GetChannelName());
				var connection = GetConnection ();
				string[] group = {"bundle_android"};
				
				loadId = playClipsSDK.loadGroups (requestInfo, connection, group);
				while (!playClipsSDK.isComplete (loadId)) {
					yield return null;
				}
			} while (playClipsSDK.hasErrors (loadId));

			PersistentData.IsGameBundleDownloaded = true;
		}

		public override string GetPlayClipsVersion ()
		{
			return "1.0";
		}

		public override string GetSharedBDPath()
		{
			return GetAssetPath("commondb_android", GetSharedChannelName());
		}
		
		public override string GetLiteBDPath()
		{
			return GetAssetPath("litedb_android", GetSharedChannelName());
		}

		public override string GetAssetPathLite(string assetName){
			return GetAssetPath(assetName + "_android", GetSharedChannelName());

		}

		/// <summary>
		/// Looks up a single media name and returns the first path the SDK gives, with no prefix.
		/// The result is an empty string when the SDK returns null or an empty dictionary.
		/// </summary>
		protected override string GetAssetPath(string assetName, string channel)
		{
			string datapath = string.Empty;
			var requestInfo = CreateRequest(channel);
			string[] mediaNames = { assetName };
			
			var locationPaths = playClipsSDK.getPath(requestInfo, mediaNames);
			if(locationPaths != null && locationPaths.Keys.Count>0){
				foreach(var location in locationPaths.Values){
					datapath = location;
					break;
				}
			}
			
			return datapath;
		}
		/// <summary>
		/// A full game reads themes from the channel passed in; any other build reads them from the
		/// shared channel instead.
		/// </summary>
		protected override string GetThemePath(string assetName, string channel)
		{
			string datapath = string.Empty;
			if(SynoRoRoot.IsFullGame){
				datapath = GetAssetPath(assetName, channel);
			}else{
				datapath = GetAssetPath(assetName, GetSharedChannelName());
			}
			return datapath;
		}

		public override string GetProvider ()
		{
 			return "ANDROID";
		}
	}

	
}
