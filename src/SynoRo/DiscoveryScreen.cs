/*
 * Holds the discovery screen's static instance and the DiscoveryDatabase it creates, so static
 * calls from the catalogue and the buttons can reach them; both are cleared when the screen is
 * destroyed. When the catalogue finishes loading, it fires a one-time landing tooltip and a
 * low-free-space warning held back by a saved counter.
 */
using UnityEngine;

using UnityEngine.Events;

namespace SynoRo
{
    public class DiscoveryScreen : MonoBehaviour
    {
        /// <summary>
        /// Free-space threshold compared with DeviceFreeSpace here and before starting a game that
        /// is not downloaded.
        /// </summary>
        public const long LANDING_MIN_FREE_SPACE = 104857600L;
            
        // We keep a static a instancePointer to connect static DB methods
        // called from the SynoRo front-end to the proper components

        static DiscoveryScreen myInstance;

        public UnityEvent LandingToolTip = new UnityEvent();
        public UnityEvent LandingNoSpace = new UnityEvent();

        // Instance

        static DiscoveryDatabase dbInstance = null;

        void Awake()
        {
            myInstance = this;
            dbInstance = new DiscoveryDatabase();
        }

        void Start()
        {
           
        }

        void OnDestroy()
        {
            myInstance = null;
            dbInstance = null;
        }

        public static void FireStartEvents()
        {
            myInstance.FireEvents();
        }

        /// <summary>
        /// The tooltip shows once, and only after more than one game has been downloaded. Each
        /// low-space start moves the counter on from 0 to 3, and it wraps back to 0; the warning
        /// shows only at 0. With low space on every start, the warning appears on the 1st, 4th, 7th
        /// and so on.
        /// </summary>
        void FireEvents()
        {
            if(!PersistentData.LandingToolTipShowed && PersistentData.DownloadedGamesCount() > 1)
            {
                LandingToolTip.Invoke();
                PersistentData.LandingToolTipShowed = true;
            }

            long freespace = FENVEVEX.HYRoot.AppInfo.DeviceFreeSpace();
            if (PersistentData.LandingFreespaceCheck == 3)
            {
                PersistentData.LandingFreespaceCheck = 0;
            }

            if (freespace < LANDING_MIN_FREE_SPACE)
            {
                if (PersistentData.LandingFreespaceCheck == 0)
                {
                    LandingNoSpace.Invoke();
                }
                PersistentData.LandingFreespaceCheck++;
            }

        }

        // API public
        #region Database
        public static DiscoveryDatabase DB {
            get { return dbInstance; }
        }
        #endregion
        #region Utils

        /// <summary>
        /// Shows the warning regardless of the counter.
        /// </summary>
        public static void ShowFreeSpaceDlg()
        {
            myInstance.LandingNoSpace.Invoke();
        }

        #endregion
    }
}
