using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FENVEVEX
{
    public abstract class IRanking
    {
        public enum loginStatus { NOT_LOGGED = 0, LOGGING_IN = 1, LOGGED_IN = 2 };
        
        private loginStatus status = loginStatus.NOT_LOGGED;
        protected string rankingType = string.Empty;
        protected string userId = string.Empty;
        public delegate void LoginEnd(bool success);
        public LoginEnd OnLoginEnd;
        
        /// <summary>
        /// Waits while status is LOGGING_IN, for at most 25 seconds. It ends at once if no login is
        /// in progress and never changes status itself, so a timeout leaves LOGGING_IN in place.
        /// </summary>
        public IEnumerator CheckLogin() {
            // Unscaled time keeps the timeout running while Time.timeScale is zero.
            float start = Time.unscaledTime;
            float elapsed = 0.0f;
            while (status == loginStatus.LOGGING_IN && elapsed < 25.0f) {
                yield return null;
                elapsed = (Time.unscaledTime - start);
            }
        }
        
        public loginStatus LoginStatus {
            get { return status; }
            set { status = value; }
        }
        
        public string RankingType {
            get {
                return rankingType;
            }
        }

        public string UserID {
            get {
                return userId;
            }
        }

        public bool IsLoggedIn {
            get {
                return status == loginStatus.LOGGED_IN ? true : false;                
            }
        }

        abstract public void Login();
        abstract public void SendScore(long score);        
        abstract public void ShowLeaderBoard();
    }
}
