/*
 * Bridges UI callbacks to game systems. Most instance methods forward inspector-bound button
 * actions to SynoRoRoot, its loader, the game controller or purchase and share services, while
 * static members hold state shared across all instances. The spinner and input blocker use
 * separate reference counters, so nested show and hide requests toggle the overlay only at the
 * first show and the last hide. Audio toggles save the choice and switch both mixer groups between
 * full and muted volume. Coroutines handle the premium purchase, which advances only once premium
 * is owned, and screenshot sharing, which captures the frame to a PNG before sharing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

using FENVEVEX;


namespace SynoRo {

    public class UIActions : MonoBehaviour {
        /// <summary>
        /// Each counter tracks outstanding show requests, so every show must be matched by one
        /// hide.
        /// </summary>
        private static int spinnerCounter = 0;
        private static int inputBlockerCounter = 0;


        public UIActions() {
        }


        /// <summary>
        /// Static, so every UIActions instance and ShopScreen read and write the same selection.
        /// </summary>
        static private string userSelection = string.Empty;

        void Start() {
        }





        public void SelectVehicle( VehicleCustomization vehicleCustomization ) {
            SynoRoRoot.LevelSettings.settings.m_vehicleCustomization = vehicleCustomization;
        }






        public void ResetVehicle() {
            GameController.Instance.PlayerVehicleController.VehicleInput.VehiclePhysics.ResetVehicle();
        }


        public void PauseGame( bool pauseState ) {
            GameController.Instance.PauseGame( pauseState );
        }


        public void StartLevel( int levelNum ) {
            SynoRoRoot.Loader.StartLevel( levelNum );
        }


        public void StartGame( string gameID ) {
            SynoRoRoot.StartGame( gameID );
        }


        public void LoadNext() {
            SynoRoRoot.Loader.LoadNext();
        }


        public void LoadMenu() {
            SynoRoRoot.Loader.LoadMenu();
        }


        public void ReloadLevel() {
            SynoRoRoot.Loader.ReloadLevel();
        }

        public void LoadGameSelection() {
            SynoRoRoot.LoadGameSelection();
        }

        public void DebugString( string message ) {
        }



        #region SPINNER
        /// <summary>
        /// Only the 0→1 and 1→0 transitions raise events. Show, show, hide leaves the counter at 1
        /// and the spinner up; the second hide reaches 0 and hides it.
        /// </summary>
        public static void ShowSpinner( bool bShow ) {

            if ( bShow ) {

                if ( spinnerCounter == 0 ) {
                    UIEvents.SpinnerEvents.ShowSpinner.Invoke();
                }
                spinnerCounter++;
            } else {
                spinnerCounter--;

                if ( spinnerCounter == 0 ) {
                    UIEvents.SpinnerEvents.HideSpinner.Invoke();
                }
            }
        }

        /// <summary>
        /// Same counting scheme as ShowSpinner, with its own counter for input blocking.
        /// </summary>
        public static void ShowInputBlocker( bool bShow ) {

            if ( bShow ) {
                if ( inputBlockerCounter == 0 ) {
                    UIEvents.SpinnerEvents.BlockInput.Invoke();
                }
                inputBlockerCounter++;
            } else {
                inputBlockerCounter--;

                if ( inputBlockerCounter == 0 ) {
                    UIEvents.SpinnerEvents.UnblockInput.Invoke();
                }
            }
        }

        public void BlockInput( bool bBlock ) {
            ShowInputBlocker( bBlock );
        }

        public static void SetSpinnerProgress( float percentage, string message ) {
            UIEvents.SpinnerEvents.ProgressValue.Invoke( percentage );
            UIEvents.SpinnerEvents.ProgressMessage.Invoke( message );
        }
        #endregion



        /// <summary>
        /// Discovery setup is skipped in demo mode.
        /// </summary>
        public void DiscoverySetUp() {

            if ( !UserSettings.m_isDemo ) {
                StartCoroutine( InfluencersDB.DiscoverySetup() );
            }
        }





        public void LoadDemoGame() {
            SynoRoRoot.StartDemo();
        }

        public void SetMusic( bool bOn ) {
            PersistentData.MusicCfg = bOn;
            // 0 dB leaves the mixer level unchanged, and -80 dB is the lowest a Unity mixer
            // accepts, so off mutes music. Both mixer groups are set so the change applies to
            // each.
            SynoRoRoot.AppSettings.m_audioMusicGroup.audioMixer.SetFloat( "MusicVolume", ( bOn ) ? 0.0f : -80.0f );
            SynoRoRoot.AppSettings.m_genericAudioMusicGroup.audioMixer.SetFloat( "MusicVolume", ( bOn ) ? 0.0f : -80.0f );
        }

        public void SetSoundFX( bool bOn ) {
            PersistentData.SoundFxCfg = bOn;
            SynoRoRoot.AppSettings.m_audioMusicGroup.audioMixer.SetFloat( "SoundVolume", ( bOn ) ? 0.0f : -80.0f );
            SynoRoRoot.AppSettings.m_genericAudioMusicGroup.audioMixer.SetFloat( "SoundVolume", ( bOn ) ? 0.0f : -80.0f );
        }

        public void SetPreserveBatteryEnabled( bool enabled ) {
            SynoRoRoot.SetPreserveBatteryEnabled( enabled );
        }

        public void SetPlayClipsEnabled( bool enabled ) {
            PersistentData.PlayClipsEnabled = enabled;
        }

        public static string UserSelection {
            get {
                return userSelection;
            }

            set {
                userSelection = value;
            }
        }

        public void ResetGame() {
            SynoRoRoot.ResetGame();
        }

        public void SetUserSelection( string selection ) {
            userSelection = selection;
        }


        public void RestorePurchases() {
            StartCoroutine( PurchasesManager.RestorePurchases() );
        }


        public void BuyPremium() {
            StartCoroutine( CoBuyPremium() );
        }


        /// <summary>
        /// Advances to the next scene only if the purchase left the player premium, so a cancelled
        /// or failed purchase stays here.
        /// </summary>
        private IEnumerator CoBuyPremium() {
            yield return StartCoroutine( PurchasesManager.BuyPremium( SynoRoRoot.GameID ) );


            if ( PersistentData.IsPremium == true ) {
                LoadNext();
            }
            yield return null;
        }



        public void ShowLeaderboard() {
            HYRoot.Ranking.ShowLeaderBoard();
        }



        public void ShareWithScreenShot( string key ) {
            StartCoroutine( CoScreenShot( key ) );
        }


        public void CheatUnlockLevel() {
            // Runs only in demo mode and only when the last played level is the current one, so
            // repeated calls without playing don't skip ahead.
            if ( UserSettings.m_isDemo && SynoRoRoot.LastLevelPlayed == PersistentData.CurrentLevel ) {
                PersistentData.CurrentLevel++;
                PersistentData.Save();
            }
        }


        void Share( string text, string image ) {
            HYRoot.AppShare.Text = text;
            HYRoot.AppShare.ImageName = image;

            // An empty image name, as CoScreenShot passes when the file write fails, shares text
            // only.
            if ( string.IsNullOrEmpty( image ) ) {
                HYRoot.AppShare.Share( text );

            } else {
                HYRoot.AppShare.ShareWithImage();
            }
        }


        IEnumerator CoScreenShot( string key ) {
            string imageName = "Screenshot.png";
            // Waits one frame and then for the end of the frame, so ReadPixels copies the fully
            // rendered screen.
            yield return null;
            yield return new WaitForEndOfFrame();

            Texture2D texture = new Texture2D( Screen.width, Screen.height, TextureFormat.RGB24, false );
            texture.ReadPixels( new Rect( 0, 0, Screen.width, Screen.height ), 0, 0 );
            byte[] bytes = texture.EncodeToPNG();

            string path = Application.persistentDataPath + "/" + imageName;

            if ( FileSystem.WriteBinaryFile( path, bytes ) == false ) {
                imageName = string.Empty;
            }

            // The texture is needed only for encoding, so it is destroyed before sharing to free
            // its memory.
            DestroyObject( texture );

            Share( FENVEVEX.Localization.GetString( key ), imageName );
        }


        public void OpenUrl( string url ) {
            Application.OpenURL( url );
        }
    } // class UIActions
} // namespace SynoRo
