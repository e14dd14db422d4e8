/*
 * Push notification backend with no native service. Init calls CancelAllLocalNotifications, which
 * does nothing here, and then registers an empty token with the server through HYRoot. Creating
 * notifications, sending the token and resetting the badge have no effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FENVEVEX;

/**
 * PH Push Notification
 */
namespace FENVEVEX
{
    public class PHPushNotification : IPushNotification
    {
        public PHPushNotification() :
            base()
        {
        }

        public override void Init()
        {
			CancelAllLocalNotifications();
			// Sending 'registration' message to server
			string token = string.Empty;
			HYRoot.SendRegistrationToServer(token);
        }

        public override void CreateLocalNotification(string text, float time)
        {
        }

        public override IEnumerator SendToken()
        {
            yield return null;
        }

        public override void CancelAllLocalNotifications()
        {
        }

        public override void ResetBadgeNumber()
        {
        }
    }
}
