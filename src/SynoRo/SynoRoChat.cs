/*
 * Lets a player send a support message. UI fields push name, email and message through write-only
 * properties. SendMail either rejects an empty message with a localized box or starts a coroutine
 * that posts the text to the backend. The posted message is the player's text followed by
 * diagnostic lines: version, genuineness, player and device ids, free space, time, OS language,
 * the save game and logged errors, plus push token and locale on test builds. A spinner covers the
 * request, and a localized result box follows it.
 */
using UnityEngine;
using UnityEngine.Events;

using System;
using System.Collections;
using System.Collections.Generic;

using FENVEVEX;



namespace SynoRo {
    public class SynoRoChat : MonoBehaviour {
        private string _name;
        private string _email;
        private string _message;


        public UnityEvent messageSent;


        public string Name {

            set {
                _name = value;
            }
        }


        public string Email {

            set {
                _email = value;
            }
        }


        public string Message {

            set {
                _message = value;
            }
        }


        public void SendMail() {

            // Null and empty are both rejected, but a message of only spaces passes.
            if ( _message == string.Empty || _message == null ) {
                var body = FENVEVEX.Localization.GetString( "_NO_MESSAGE_FAIL" );
                var cancelLabel = FENVEVEX.Localization.GetString( "_CHAT_BUTTON_OK" );

                HYRoot.MessageBox.Show( string.Empty, body, cancelLabel );
            } else {
                StartCoroutine( CoSendMail() );
            }
        }


        private IEnumerator CoSendMail() {
            string title = string.Empty;
            string body = string.Empty;
            string cancelLabel = string.Empty;
            string gameVersion = SynoRoRoot.GetGameVersionString();
            string systemLanguage = Application.systemLanguage.ToString();


            UIEvents.SpinnerEvents.ShowSpinner.Invoke();


            // Name and email are added as last set, which is null if that field was never filled.
            Hashtable paramsMail = new Hashtable();
            paramsMail.Add( "userName", _name );
            paramsMail.Add( "email", _email );


            var saveGame = PersistentData.GetSaveGame();
            var errList = String.Join( ",", FENVEVEX.Log.ErrorList.ToArray() );
            var messageMail = _message
                              + "\n"
                              + " \n"
                              + "Game: YouTurbo" + "\n"
                              + "GameVersion: " + gameVersion + "\n"
                              + "IsGenuine: " + HYRoot.AppInfo.IsGenuine + "\n"
                              + "UserId: " + SynoRoRoot.PlayerID + "\n"
                              + "DeviceFreeSpace (bytes): " + HYRoot.AppInfo.DeviceFreeSpace() + "\n"
                              + "DeviceId: " + SystemInfo.deviceUniqueIdentifier + "\n"
                              + "Device: " + SystemInfo.deviceModel + "\n"
                              + "DateTime: " + DateTime.Now.ToString() + "\n"
                              + "OSLanguage: " + systemLanguage + "\n"
                              + " \n"
                              + "SaveGame:" + saveGame + "\n"
                              + " \n"
                              + "ErrorList:" + errList + "\n"
            ;


            // Test builds append extra diagnostics after the standard block.
            if ( FENVEVEX.HYRoot.IsTestBuild == true ) {
                messageMail += "\n \n PUSH TOKEN: " + FENVEVEX.HYRoot.PushNotification.Token;
                messageMail += "\n \n LOCALE LANGUAGE: " + FENVEVEX.HYRoot.AppInfo.GetLocaleLanguage();
            }

            paramsMail.Add( "message", messageMail );
            HYAsyncResult result = new FENVEVEX.HYAsyncResult();
            // Waits for the backend call to finish, and result is read only after this completes.
            yield return StartCoroutine( HYBackEnd.CallMethod( "postMessageUser", paramsMail, result ) );


            if ( result.Success == true ) {
                title = FENVEVEX.Localization.GetString( "_CHAT_TITLE_OK" );
                body = FENVEVEX.Localization.GetString( "_CHAT_BODY_OK" );
                cancelLabel = FENVEVEX.Localization.GetString( "_CHAT_BUTTON_OK" );
                // messageSent fires only on success; a failure shows the fail texts and does not
                // raise it.
                messageSent.Invoke();
            } else {
                title = FENVEVEX.Localization.GetString( "_CHAT_TITLE_FAIL" );
                body = FENVEVEX.Localization.GetString( "_CHAT_BODY_FAIL" );
                cancelLabel = FENVEVEX.Localization.GetString( "_CHAT_BUTTON_FAIL" );
            }

            HYRoot.MessageBox.Show( title, body, cancelLabel );
            // The spinner is hidden on both paths, after the result box is shown.
            UIEvents.SpinnerEvents.HideSpinner.Invoke();
        }
    }

    // class SynoRoChat
}
// SynoRo
