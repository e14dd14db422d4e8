/*
 * Implements the PlayClips wrapper without calling the SDK. Each download coroutine finishes after
 * one frame, and the two main bundle downloads still set their PersistentData flags, so
 * DownloadAll runs through to the end. Paths are built directly under a Builds folder one level
 * above Application.dataPath, using channel or folder names in place of SDK lookups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SynoRo
{
	public class PHPlayclipsWrapper : IPlayClipsWrapper {

		public PHPlayclipsWrapper(PlayclipsSdkWrapper sdkWrapper) : base(sdkWrapper){}

		/// <summary>
		/// Waits one frame and then marks the shared bundle as downloaded, without fetching
		/// anything.
		/// </summary>
		public override IEnumerator DownLoadSharedBundle()
		{
			yield return null;
			PersistentData.IsSharedBundleDownloaded = true;
		}

		public override IEnumerator DownLoadSharedLiteBundle()
		{
			yield return null;
		}

		public override IEnumerator DownLoadGameBundle()
		{
			yield return null;
			PersistentData.IsGameBundleDownloaded = true;
		}

		/// <summary>
		/// No group is loaded: the coroutine ends after one frame, whatever the retry flag says.
		/// </summary>
		protected override IEnumerator CoDownloadGroup(string group, string channel, bool retry)
		{
			yield return null;
		}
		
		public override IEnumerator CoDownloadMedias(string[] medias, string channel, bool retry){
			yield return null;
		}

		public override string GetPlayClipPathByTag(string tag){
			// Returns the same video file for every tag.
			return Application.dataPath + "/../Builds/PlayClips/Placeholder/playclip_4_3_017.mp4";
		}

		public override string GetPlayClipsVersion ()
		{
			return "1.0";
		}

		public override string GetSharedBDPath()
		{
			return Application.dataPath + "/../Builds/Bundles/shared/Editor/commondb";
		}
		
		public override string GetLiteBDPath()
		{
			return Application.dataPath + "/../Builds/Bundles/shared_lite/Editor/litedb";
		}

		/// <summary>
		/// Full games read from the shared folder and other builds from shared_lite. The asset name
		/// is used without a platform suffix.
		/// </summary>
		public override string GetAssetPathLite(string assetName){
			string path = string.Empty;
			if(SynoRoRoot.IsFullGame){
				path += Application.dataPath + "/../Builds/Bundles/shared/Editor/" + assetName;
			}else{
				path += Application.dataPath + "/../Builds/Bundles/shared_lite/Editor/" + assetName;
			}
			return path;
		}

		protected override string GetAssetPath(string assetName, string channel)
		{
			// The channel becomes a folder name: channel "abc" with asset "main" gives dataPath +
			// "/../Builds/Bundles/abc/Editor/main".
			return Application.dataPath + "/../Builds/Bundles/" + channel + "/Editor/" + assetName;
		}

		/// <summary>
		/// The channel argument is not used: full games read from a folder named after the
		/// lower-cased game ID, and other builds from shared_lite.
		/// </summary>
		protected override string GetThemePath(string assetName, string channel)
		{
			string datapath = string.Empty;
			if(SynoRoRoot.IsFullGame){
				datapath += Application.dataPath + "/../Builds/Bundles/" + SynoRoRoot.GameID.ToLower() + "/Editor/" + assetName;
			}else{
				datapath += Application.dataPath + "/../Builds/Bundles/shared_lite/Editor/" + assetName;
			}
			return datapath;
		}

		public override string GetProvider ()
		{
			return "PLACEHOLDER";
		}
	}

	
}
