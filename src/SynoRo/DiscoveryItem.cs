/*
 * Describes one discovery game. The constructor derives metadata, thumbnail and cover paths from
 * the game ID and the shared channel, reads the metadata JSON for names, description and hidden
 * flag, and marks the item usable only when that succeeds. The sprite fields are filled later by
 * the discovery database as images load.
 */
using System;
using System.Collections;
using UnityEngine;
using FENVEVEX;

namespace SynoRo
{
    public class DiscoveryItem
    {
        public string GameId;

        public string ChannelName;
        public string SearchName;
        public string Description;
        public string Title;
        public int SortOrder;

        public bool isFeatured;
        public bool isHidden;
        public bool isOk; //Can it be loaded or is it corrupt

        public string MetaPath;
        public string ThumbPath;
        public string CoverPath;

        #region Image Cache

        public Sprite Thumbnail;     // Thumbnail image
        public Sprite Cover;         // Cover full image

        #endregion

        /// <summary>
        /// isOk only becomes true if the metadata file exists, was read and decodes; corrupt items are left
        /// with default fields.
        /// </summary>
        public DiscoveryItem(string myId)
        {
            GameId = myId;
            string channel = PlayClipsManager.PlayClipsWrapper.GetSharedChannelName();

            // Each file name is a fixed prefix plus the game ID, looked up in the shared channel.
            MetaPath = PlayClipsManager.GetMediaPath("discovery_metadata_" + GameId, channel);
            ThumbPath = PlayClipsManager.GetMediaPath("discovery_thumbnail_" + GameId, channel);
            CoverPath = PlayClipsManager.GetMediaPath("discovery_cover_" + GameId, channel);


            if (!string.IsNullOrEmpty(MetaPath))
            {
                string metaText;
                bool isRead = FileSystem.ReadExternalTextFile(MetaPath, out metaText);
                Hashtable meta = isRead ? Json.jsonDecode(metaText) as Hashtable : null;

                if (meta != null)
                {
                    JSonObject jso = new JSonObject(meta);
                    LoadJSon(jso);
                    isOk = true;
                }
            }
        }

        void LoadJSon(JSonObject js)
        {
            ChannelName = js.GetString("channelName");
            // Lowercased here so searches, which lowercase the query, match regardless of case.
            SearchName = js.GetString("searchName").ToLower();
            Description = js.GetString("description");
            Title = js.GetString("gameTitle");
            // A missing hidden key counts as not hidden.
            isHidden = js.GetBoolNoCheck("hidden",false);
        }

        /// <summary>
        /// A featured game stops counting as featured once it is unlocked.
        /// </summary>
        public bool IsFeatured()
        {
            return isFeatured && !PersistentData.IsGameUnlocked(GameId);
        }
    }
}
