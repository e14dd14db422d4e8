/*
 * Stands in for the PlayClips wrapper without downloading anything. The bundle and media
 * coroutines wait a single frame, and the shared and game bundle ones then mark their bundle as
 * downloaded in PersistentData. Path queries build fixed locations under
 * Application.persistentDataPath, and version and provider are constant strings. Theme lookups
 * reuse the Bundles/channel/asset layout and choose between the requested channel and the shared
 * one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SynoRo
{
    public class AndroidLocalPlayclipsWrapper : IPlayClipsWrapper
    {
        public AndroidLocalPlayclipsWrapper(PlayclipsSdkWrapper sdkWrapper)
            :base(sdkWrapper)
        {
        }

        public override IEnumerator DownLoadSharedBundle()
        {
            yield return null;
            // Yielding one frame first means a caller that yields on this coroutine resumes on the
            // next frame and then finds the flag already set.
            PersistentData.IsSharedBundleDownloaded = true;
        }

        public override IEnumerator DownLoadGameBundle()
        {
            yield return null;
            PersistentData.IsGameBundleDownloaded = true;
        }

        public override IEnumerator DownLoadSharedLiteBundle()
        {
            yield return null;
        }

        /// <summary>
        /// Group and media downloads finish after one frame without touching files, whatever the
        /// retry flag says.
        /// </summary>
        protected override IEnumerator CoDownloadGroup(string group, string channel, bool retry)
        {
            yield return null;
        }

        public override IEnumerator CoDownloadMedias(string[] medias, string channel, bool retry)
        {
            yield return null;
        }

        public override string GetPlayClipPathByTag(string tag)
        {
            // Every tag, null or unknown included, resolves to this same clip path, and nothing
            // checks that the file exists.
            return Application.persistentDataPath + "/PlayClips/Placeholder/playclip_4_3_017.mp4";
        }

        public override string GetPlayClipsVersion()
        {
            return "1.0";
        }

        public override string GetSharedBDPath()
        {
            return Application.persistentDataPath + "/Bundles/shared/" + "commondb";
        }


        public override string GetLiteBDPath()
        {
            return Application.persistentDataPath + "/Bundles/shared/litedb";
        }


        public override string GetAssetPathLite(string assetName)
        {
            return Application.persistentDataPath + "/Bundles/shared/" + assetName;
        }

        protected override string GetAssetPath(string assetName, string channel)
        {
            // Example: assetName "level1" with channel "es" gives persistentDataPath +
            // "/Bundles/es/level1".
            return Application.persistentDataPath + "/Bundles/" + channel + "/" + assetName;
        }

        protected override string GetThemePath(string assetName, string channel)
        {
            string path = string.Empty;

            // When IsFullGame is false, the caller's channel is replaced by the shared channel
            // name, so themes are read from the shared bundle folder.
            if (SynoRoRoot.IsFullGame)
            {
                path = GetAssetPath(assetName, channel);
            }
            else
            {
                path = GetAssetPath(assetName, GetSharedChannelName());
            }
            return path;
        }

        public override string GetProvider()
        {
            return "PLACEHOLDER";
        }


    }
}
