/*
 * Builds the discovery catalogue. A download of discovery media holds a named lock, and loading
 * waits until that lock is released, either by the download ending or, when media were already
 * downloaded, by a ten-second timeout. Each game ID then becomes an item, and only items whose
 * metadata loaded are kept, sorted and indexed by ID ignoring case. Search, demo lookup and image
 * loading all read these collections, so they need the load to have finished. Thumbnails and
 * covers are cached on their items.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using FENVEVEX;

namespace SynoRo
{
    public class DiscoveryDatabase
    {
        /// <summary>
        /// Items whose metadata loaded, in ItemSort order; null until AsyncLoadItems reaches this
        /// point.
        /// </summary>
        private List<DiscoveryItem> filteredItems;
        private Dictionary<string, DiscoveryItem> idIndex;

        static string DISCOVERY_LOAD_LOCK = "DISCOVERY_LOAD_LOCK";

        public DiscoveryDatabase()
        {
        }

        public void LoadItems()
        {
            HYRoot.StartCo(AsyncLoadItems());
        }

        IEnumerator AsyncLoadItems()
        {
            Coroutine downloadCo = HYRoot.StartCo(DownloadDiscoveryMedias());
            while (CoLock.IsLocked(DISCOVERY_LOAD_LOCK))
            {
                yield return null;
            }

            // The download is stopped here even if only the timeout released the lock.
            HYRoot.StopCo(downloadCo);

            List<string> featured = new List<string>(InfluencersDB.Featured);
            string[] games = InfluencersDB.Games;

            yield return null;

            filteredItems = new List<DiscoveryItem>();
            idIndex = new Dictionary<string, DiscoveryItem>(StringComparer.OrdinalIgnoreCase);
            // Catalogue position among loaded items, used as the last tie-breaker in ItemSort.
            int order = 0;
            foreach (string gameid in games)
            {
                DiscoveryItem newItem = new DiscoveryItem(gameid);
                
                if (newItem.isOk)
                {
                    newItem.isFeatured = featured.Contains(newItem.GameId);
                    newItem.SortOrder = order++;
                    filteredItems.Add(newItem);
                    // Indexer assignment lets a repeated game ID overwrite the index entry instead
                    // of throwing, while both copies stay in the list.
                    idIndex[newItem.GameId] = newItem;
                }
            }

            // Sorting reads unlock, completion and progress now, so later progress changes do not
            // reorder the list until the items are loaded again.
            filteredItems.Sort(ItemSort);

            DiscoveryScreen.FireStartEvents();
           
            UIEvents.StartScreenEvents.DiscoveryStart.Invoke();
            IsLoaded = true;
        }

        /// <summary>
        /// Unlocked games come first, and unfinished ones before completed ones. Within the same
        /// status, higher progress comes first, then catalogue order. Locked games keep their
        /// catalogue order. The comparer returns 0 only for an item compared with itself.
        /// </summary>
        int ItemSort(DiscoveryItem a, DiscoveryItem b)
        {        
            bool isUnlockedA = PersistentData.IsGameUnlocked(a.GameId);
            bool isUnlockedB = PersistentData.IsGameUnlocked(b.GameId);

            if (isUnlockedA && !isUnlockedB)
                return -1;

            if (isUnlockedB && !isUnlockedA)
                return 1;

            // BOTH UNLOCKED

            if (isUnlockedA && isUnlockedB)
            {
                // UNLOCKED - Compare completed status

                bool isCompleteA = PersistentData.GameCompleted(a.GameId);
                bool isCompleteB = PersistentData.GameCompleted(b.GameId);

                if (isCompleteA && !isCompleteB)
                {
                    return 1;
                }

                if (isCompleteB && !isCompleteA)
                {
                    return -1;
                }

                // SAME COMPLETED STATUS - Compare progress

                int progA = PersistentData.GameProgress(a.GameId);
                int progB = PersistentData.GameProgress(b.GameId);

                if (progA > progB)
                    return -1;

                if (progB > progA)
                    return 1;
            }

            // LOCKED, or same status and progress - Compare order in CMS

            if (a.SortOrder < b.SortOrder)
                return -1;

            if (b.SortOrder < a.SortOrder)
                return 1;

            return 0;
        }

        /// <summary>
        /// On the first launch it checks internet, watches for a slow connection and downloads with
        /// retry, holding the lock to the end. On later launches a ten-second timer can release the
        /// lock early, and the download runs only when the network is reachable.
        /// </summary>
        IEnumerator DownloadDiscoveryMedias()
        {
            FENVEVEX.CoLock.GetLock(DISCOVERY_LOAD_LOCK);

            Coroutine checkCo = null;
            bool bRetry = false;
            if (!PersistentData.IsDiscoveryDownloaded)
            {
                yield return HYRoot.StartCo(SynoRoRoot.CheckForceInternet());
                checkCo = HYRoot.StartCo(SynoRoRoot.CoSlowConnectionCheck());
                bRetry = true;
            }
            else
            {
                checkCo = HYRoot.StartCo(DiscoveryTimeoutCheck());
            }

            if (Application.internetReachability != NetworkReachability.NotReachable || !PersistentData.IsDiscoveryDownloaded)
            {
                yield return HYRoot.StartCo(PlayClipsManager.PlayClipsWrapper.DownloadGroup(InfluencersDB.DownloadGroup, PlayClipsManager.PlayClipsWrapper.GetSharedChannelName(), bRetry));
                PersistentData.IsDiscoveryDownloaded = true;
            }

            HYRoot.StopCo(checkCo);
            FENVEVEX.CoLock.ReleaseLock(DISCOVERY_LOAD_LOCK);
        }

        /// <summary>
        /// Lets the catalogue load from media downloaded earlier if this download takes longer than
        /// ten seconds.
        /// </summary>
        IEnumerator DiscoveryTimeoutCheck()
        {
            yield return new WaitForSeconds(10f);
            FENVEVEX.CoLock.ReleaseLock(DISCOVERY_LOAD_LOCK);
        }

        /// <summary>
        /// The index ignores the case of IDs; an unknown ID throws.
        /// </summary>
        public DiscoveryItem GetItemById(string gameId)
        {   
            // Lowercasing does not change the lookup, since the index comparer already ignores
            // case.
            gameId = gameId.ToLower();
            return idIndex[gameId];
            
        }

        /// <summary>
        /// Case is ignored here as well, through the index comparer.
        /// </summary>
        public bool HasItem(string gameId)
        {
            return idIndex.ContainsKey(gameId);
        }

        /// <summary>
        /// A "!#" prefix turns the rest into an exact hidden-demo lookup. With an empty search,
        /// items that are featured and still locked are left out; with search text they are
        /// included. Hidden items never appear. Matching is a substring test on the lowercased
        /// search name, so "ab" matches "crabs" and an empty search matches every item.
        /// </summary>
        public List<string> SortedGameList(string search)
        {
            if( search.StartsWith( "!#" ) )
            {
                return FindDemo(search.Substring( 2 ));
            }

            bool searchlist = !string.IsNullOrEmpty(search);

            List<string> gameIdList = new List<string>();
            foreach (DiscoveryItem di in filteredItems)
            {
                if (searchlist || !di.IsFeatured())
                {
                    if (!di.isHidden && di.SearchName.Contains(search.ToLower()))
                        gameIdList.Add(di.GameId);
                }
            }

            return gameIdList;
        }

        /// <summary>
        /// Only hidden items match, by exact lowercase name; at most one ID is returned, the first
        /// in sorted order.
        /// </summary>
        public List<string> FindDemo(string search)
        {
            List<string> gameIdList = new List<string>();
            foreach( DiscoveryItem di in filteredItems)
            {
                if (di.isHidden && di.SearchName == search.ToLower())
                {
                    gameIdList.Add(di.GameId);
                    return gameIdList;
                }
            }
            return gameIdList;
        }

        private IEnumerator CoLoadImage(string path, Image img)
        {
            WWW www = new WWW("file://" + path);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                // The texture starts at the Image's rect size, truncated to whole pixels; loading
                // the picture gives it the picture's size.
                int height = (int)img.rectTransform.rect.height;
                int width = (int)img.rectTransform.rect.width;

                Texture2D pictureT2D = new Texture2D(width, height, TextureFormat.RGBA32, false);

                www.LoadImageIntoTexture(pictureT2D);

                Rect finalTextureRect = new Rect(0,0,pictureT2D.width,pictureT2D.height);

                // Pivot at the bottom-left corner, one pixel per world unit.
                img.sprite = Sprite.Create(pictureT2D, finalTextureRect, finalTextureRect.min, 1);
            }
            else
            {
                // A failed load leaves no picture, not the one the image showed before.
                img.sprite = null;
            }
        }

        public void LoadThumbImage(string ID, Image img)
        {
            HYRoot.StartCo(CoLoadThumbImage(ID, img));
        }

        /// <summary>
        /// Caches the first loaded sprite. If the load fails, nothing is cached and the next call
        /// loads again.
        /// </summary>
        public IEnumerator CoLoadThumbImage(string ID, Image img)
        {
            DiscoveryItem item = idIndex[ID];
            if(item.Thumbnail == null)
            {
                // The cached sprite is taken from img after the load, so whatever the load left
                // there is what gets cached.
                yield return HYRoot.StartCo(this.CoLoadImage(idIndex[ID].ThumbPath, img));
                item.Thumbnail = img.sprite;
            }
            else
            {
                img.sprite = item.Thumbnail;
            }
        }

        public void LoadCoverImage(string ID, Image img)
        {
            HYRoot.StartCo(CoLoadCoverImage(ID, img));
        }

        /// <summary>
        /// Same caching as for thumbnails, on the item's Cover field.
        /// </summary>
        public IEnumerator CoLoadCoverImage(string ID, Image img)
        {
            DiscoveryItem item = idIndex[ID];
            if (item.Cover == null)
            {
                yield return HYRoot.StartCo(this.CoLoadImage(idIndex[ID].CoverPath, img));
                item.Cover = img.sprite;
            }
            else
            {
                img.sprite = item.Cover;
            }
        }

        /// <summary>
        /// Becomes true only at the end of AsyncLoadItems and is never cleared.
        /// </summary>
        public bool IsLoaded { get; private set; }
    }
}
