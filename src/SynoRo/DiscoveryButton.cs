/*
 * A button for one game. Each time it starts, changes game or is refreshed, it fires a reset
 * event, then state, progress, download and name events built from saved player data, and loads
 * the game's thumbnail. Depending on premium status, clicks start the game, warn about free space
 * or open the landing page.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace SynoRo
{
    public class DiscoveryButton : MonoBehaviour, IPointerClickHandler {

        public string gameID;
        public Image Picture;

        public UnityEvent ResetEv = new UnityEvent();
        public FENVEVEX.StringEvent StateEv = new FENVEVEX.StringEvent();
        public FENVEVEX.StringEvent ProgressEv = new FENVEVEX.StringEvent();
        public FENVEVEX.StringEvent NameEv = new FENVEVEX.StringEvent();
        public UnityEvent DownloadEv = new UnityEvent();

        void Start () {
            FireEvents();
        }

        public void ChangeGame(string Id)
        {
            gameID = Id;
            FireEvents();
        }

        public void Refresh()
        {
            FireEvents();
        }

        #region IPointerClickHandler implementation

        /// <summary>
        /// Premium players start the game unless it still needs downloading and free space is under
        /// the landing minimum, which shows the space dialog instead; other players get the landing
        /// page for the game.
        /// </summary>
        public void OnPointerClick(PointerEventData ped)
        {
            if (PersistentData.IsPremium)
            {
                if (!PersistentData.IsGameDownloaded(gameID) &&
                    FENVEVEX.HYRoot.AppInfo.DeviceFreeSpace() < DiscoveryScreen.LANDING_MIN_FREE_SPACE)
                {
                    DiscoveryScreen.ShowFreeSpaceDlg();
                }
                else
                { 
                    UIEvents.DiscoveryEvents.StartGame.Invoke(gameID);
                }
            }
            else
            {
                UIEvents.DiscoveryEvents.OpenLanding.Invoke(gameID);
            }
        }
        #endregion

        void FireEvents()
        {
            // Reset goes first so listeners clear the previous game's state before the new events
            // arrive.
            ResetEv.Invoke();

            DiscoveryItem item = DiscoveryScreen.DB.GetItemById(gameID);
            string gameState = "notpurchased";

            if (PersistentData.IsPremium || PersistentData.IsGameUnlocked(gameID))
            {
                gameState = PersistentData.GameCompleted(gameID) ? "completed" : "purchased";

                int progress = PersistentData.GameProgress(gameID);
                // Progress 7 gives "07/30"; without premium it is capped at LAST_FREEMIUM_LEVEL.
                string progStr = string.Format("{0:D2}/30", PersistentData.IsPremium? progress : Mathf.Min(progress, SynoRoRoot.LAST_FREEMIUM_LEVEL));

                ProgressEv.Invoke(progStr);

                if (!PersistentData.IsGameDownloaded(gameID))
                {
                    DownloadEv.Invoke();
                }
            }
            
            StateEv.Invoke(gameState);
            NameEv.Invoke(item.ChannelName);
            DiscoveryScreen.DB.LoadThumbImage(gameID, Picture);
        }
    }
}
