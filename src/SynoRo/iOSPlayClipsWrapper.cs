using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SynoRo
{
	public class iOSPlayClipsWrapper : IPlayClipsWrapper {
		public iOSPlayClipsWrapper(PlayclipsSdkWrapper sdkWrapper) : base(sdkWrapper){}


		/// <summary>
		/// Starts a load of the single group and waits frame by frame for completion. It reloads
		/// with a new id only while retry is true and hasErrors reports errors.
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
		/// The same polling and retry loop as CoDownloadGroup, applied to the media names as
		/// passed.
		/// </summary>
		public override IEnumerator CoDownloadMedias(string[] medias, string channel, bool retry){
			string loadId = null;
			do{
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
		/// Searches the current game's channel for the tag with weight 1. It returns the first path
		/// in the dictionary's enumeration order, or an empty string when nothing is found.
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
					mylocationPath = location;
					break;
				}
			}
			return mylocationPath;
		}

		/// <summary>
		/// This loop ignores any retry setting and reloads the shared channel's iOS bundle group
		/// until hasErrors is false. Only after that does it set the shared-bundle flag.
		/// </summary>
		public override IEnumerator DownLoadSharedBundle()
		{
			string loadId = null;
			do {
				var requestInfo = CreateRequest (GetSharedChannelName());
				var connection = GetConnection ();
				string[] group = {"bundle_ios"};
				
				loadId = playClipsSDK.loadGroups (requestInfo, connection, group);
				while (!playClipsSDK.isComplete (loadId)) {
					yield return null;
				}
			} while (playClipsSDK.hasErrors (loadId));
			
			PersistentData.IsSharedBundleDownloaded = true;
		}

		/// <summary>
		/// Retries the same way on the shared channel, but records nothing when it succeeds.
		/// </summary>
		public override IEnumerator DownLoadSharedLiteBundle()
		{
			string loadId = null;
			do {
				var requestInfo = CreateRequest (GetSharedChannelName());
				var connection = GetConnection ();
				string[] group = {"bundle_lite_ios"};
				
				loadId = playClipsSDK.loadGroups (requestInfo, connection, group);
				while (!playClipsSDK.isComplete (loadId)) {
					yield return null;
				}
			} while (playClipsSDK.hasErrors (loadId));
		}
		
		/// <summary>
		/// The same group name as the shared bundle, but loaded from the current game's channel, so
		/// it is a separate download.
		/// </summary>
		public override IEnumerator DownLoadGameBundle()
		{
			string loadId = null;
			do {
				var requestInfo = CreateRequest (GetChannelName());
				var connection = GetConnection ();
				string[] group = {"bundle_ios"};
				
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
			return GetAssetPath("commondb_ios", GetSharedChannelName());
		}
		
		public override string GetLiteBDPath()
		{
			return GetAssetPath("litedb_ios", GetSharedChannelName());
		}

		/// <summary>
		/// The "_ios" suffix is added to the name, and the lookup always uses the shared channel.
		/// </summary>
		public override string GetAssetPathLite(string assetName){
			return GetAssetPath(assetName + "_ios", GetSharedChannelName());
			
		}

		/// <summary>
		/// Asks the SDK for one media name and takes the first path returned. It falls back to an
		/// empty string for a null or empty result.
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
		/// A full game uses the channel passed in. Other builds look the theme up on the shared
		/// channel.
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
			return "IOS";
		}
	}
	
	
}
