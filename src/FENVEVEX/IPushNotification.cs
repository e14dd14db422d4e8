using System.Collections;

namespace FENVEVEX
{
    /// <summary>
    /// Abstract contract for push notifications; Token stays empty until a subclass assigns token.
    /// </summary>
    public abstract class IPushNotification
    {
        /// <summary>
        /// Static, so every subclass instance shares one count.
        /// </summary>
        static protected int localNotificationCount = 0;
        protected string token = string.Empty;

        public string Token {
            get {
                return token;
            }
        }

        abstract public void Init();
        abstract public void CreateLocalNotification(string text, float time);
        abstract public void CancelAllLocalNotifications();
        abstract public void ResetBadgeNumber();
        abstract public IEnumerator SendToken();
    }
}
