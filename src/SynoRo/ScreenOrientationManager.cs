using UnityEngine;
using System.Text.RegularExpressions;
using System.Collections;

// Fix for iOS 10 having issues with applications not properly switching orientation after entering or when returning from background

namespace SynoRo
{
    /// <summary>
    /// Enforces a portrait or landscape lock. On iOS 10 it uses a forced-rotation workaround so the
    /// screen actually turns.
    /// </summary>
    public class ScreenOrientationManager : MonoBehaviour
    {
        private const int NUM_FRAMES_TO_FORCE_ORIENTATION = 10;
        private const float SECONDS_TO_WAIT_ON_RESUME = 1.0f;

        #region Inspector Variables

        public SynoRoScreenOrientation m_desiredOrientation;

        #endregion

        #region Member Variables

        private bool m_ios10HackEnabled = false;
        private bool m_coroutineRunning = false;
        private bool m_justReturnedFromBackground = false;

        #endregion

        #region Public Properties

        public SynoRoScreenOrientation DesiredOrientation
        {
            get
            {
                return m_desiredOrientation;
            }

            set
            {
                m_desiredOrientation = value;

                // While a switch is still running, only the new value is stored; the running
                // coroutine applies it when it ends.
                if (!m_coroutineRunning)
                {
                    SetScreenOrientation(value);
                }
            }
        }

        #endregion

        #region MonoBehaviour Functions

        public void Awake()
        {
            // Set Application orientation based on the current device orientation
            switch (Screen.orientation)
            {
                case ScreenOrientation.Portrait:
                case ScreenOrientation.PortraitUpsideDown:
                case ScreenOrientation.Unknown:
                    {
                        DesiredOrientation = SynoRoScreenOrientation.Portrait;
                        break;
                    }

                case ScreenOrientation.LandscapeLeft:
                case ScreenOrientation.LandscapeRight:
                // AutoRotation is treated as landscape at startup.
                case ScreenOrientation.AutoRotation:
                    {
                        DesiredOrientation = SynoRoScreenOrientation.Landscape;
                        break;
                    }
            }
            
            // Check if the application should enable the iOS 10 orientation hack (yuck)
            Regex regex = new Regex(@"(iOS|iPhone OS|iPad OS) 10", RegexOptions.IgnoreCase);
            // Matches the "10" prefix, so versions such as "iOS 10.3" enable the workaround.
            m_ios10HackEnabled = regex.IsMatch(SystemInfo.operatingSystem);
        }

        public void OnApplicationPause(bool pause)
        {
            // Application is being restored from pause
            if (!pause)
            {
                // Flag this so we can wait before hackily forcing orientation
                m_justReturnedFromBackground = true;
            }
        }

        #endregion

        #region Private Functions

        private void SetScreenOrientation(SynoRoScreenOrientation newOrientation)
        {
            StartCoroutine(co_SetScreenOrientation(newOrientation));
        }

        private IEnumerator co_SetScreenOrientation(SynoRoScreenOrientation newOrientation)
        {
            m_coroutineRunning = true;

            if (m_ios10HackEnabled)
            {
                // We just resumed from background, so wait a moment before we force orientation
                // (Fixes framebuffer frame in landscape causing scaling)
                if (m_justReturnedFromBackground)
                {                    
                    // Waits only after a resume from the background. The flag is cleared at the
                    // end of this coroutine.
                    yield return new WaitForSeconds(SECONDS_TO_WAIT_ON_RESUME);
                }

                // Briefly set the opposite orientation before forcing the desired one
                Screen.orientation = newOrientation == SynoRoScreenOrientation.Landscape ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;

                // Wait one frame for the next part of this hack to avoid getting bad values
                yield return null;

                // Keep forcing the screen orientation for a few frames
                for (int i = 0; i < NUM_FRAMES_TO_FORCE_ORIENTATION; i++)
                {
                    ScreenOrientation forcedOrientation;

                    if (newOrientation == SynoRoScreenOrientation.Portrait)
                    {
                        // Keeps an upside-down device upside down rather than flipping it to plain
                        // portrait.
                        forcedOrientation = Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown ? ScreenOrientation.PortraitUpsideDown : ScreenOrientation.Portrait;
                    }
                    else
                    {
                        forcedOrientation = Input.deviceOrientation == DeviceOrientation.LandscapeRight ? ScreenOrientation.LandscapeRight : ScreenOrientation.LandscapeLeft;
                    }

                    Screen.orientation = forcedOrientation;
                    yield return null;
                }
            }
            else
            {
                ScreenOrientation forcedOrientation;

                if (newOrientation == SynoRoScreenOrientation.Portrait)
                {
                    forcedOrientation = Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown ? ScreenOrientation.PortraitUpsideDown : ScreenOrientation.Portrait;
                }
                else
                {
                    forcedOrientation = Input.deviceOrientation == DeviceOrientation.LandscapeRight ? ScreenOrientation.LandscapeRight : ScreenOrientation.LandscapeLeft;
                }

                Screen.orientation = forcedOrientation;
                yield return null;
            }

            // Only the rotations of the target family stay enabled, so AutoRotation cannot leave
            // portrait or landscape.
            Screen.autorotateToPortrait = newOrientation == SynoRoScreenOrientation.Portrait;
            Screen.autorotateToPortraitUpsideDown = newOrientation == SynoRoScreenOrientation.Portrait;

            Screen.autorotateToLandscapeLeft = newOrientation == SynoRoScreenOrientation.Landscape;
            Screen.autorotateToLandscapeRight = newOrientation == SynoRoScreenOrientation.Landscape;
            Screen.orientation = ScreenOrientation.AutoRotation;

            // Okay, hacks are done.
            m_justReturnedFromBackground = false;
            // Cleared last. A DesiredOrientation change made during the switch is applied now.
            m_coroutineRunning = false;
            if (m_desiredOrientation != newOrientation)
            {
                SetScreenOrientation(m_desiredOrientation);
            }
        }

        #endregion
    }
}
