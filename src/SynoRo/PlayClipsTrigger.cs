/*
 * Asks PlayClipsManager to play a clip once each time all BaseCondition components under this
 * object become true. Awake caches the conditions and splits clipTags on underscores, optionally
 * suffixing each tag with "W" plus the active level's theme. Update evaluates the conditions every
 * frame and drives a two-state machine that fires on the rising edge only. The forced flag is
 * decided from the first tag before any suffix is added.
 */
using System;
using UnityEngine;
using System.Linq;

namespace SynoRo
{
    [Serializable]
    public class PlayClipsTrigger : MonoBehaviour {

        /// <summary>
        /// Gathered once in Awake, so conditions added as children later are never evaluated.
        /// </summary>
        private BaseCondition[] conditions;
        public string clipTags = string.Empty;
        private readonly char[] separators = new char[] { '_' };
        private string[] splittedTags;
        public bool appendWorldTag;
        public bool triggerWhenNotPlaying;
        public float priority;
        private bool forcePlayClip;

        private enum State
        {
            WaitingForTrue,
            /// <summary>
            /// After firing, the trigger waits here until at least one condition fails, then
            /// re-arms, so holding conditions true plays the clip only once.
            /// </summary>
            WaitingForAnyFalse,
        }

        private State m_state = State.WaitingForTrue;

        public void Awake()
        {
            conditions = GetComponentsInChildren<BaseCondition>();

            splittedTags = clipTags.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            // clipTags must yield at least one non-empty tag, or indexing [0] throws. Example:
            // "jump_high" splits into "jump" and "high".
            forcePlayClip = SynoRoRoot.AppSettings.m_forcedPlayClipTags.Contains(splittedTags[0]);

            if(appendWorldTag && SynoRoRoot.Loader != null)
            {
                for (int i = 0; i < splittedTags.Length; i++ )
                {
                    // Example: tag "jump" with a theme value of 2 becomes "jumpW2".
                    splittedTags[i] += "W" + SynoRoRoot.GetThemeByLevel(SynoRoRoot.Loader.ActiveLevel);
                }
            }
        }

        private void Update()
        {
            var conditionsAreTrue = EvaluateConditions();

            switch(m_state)
            {
                case State.WaitingForTrue:
                    if (conditionsAreTrue)
                    {
                        // When the game is not Playing, the state stays WaitingForTrue, so the clip
                        // fires on a later frame once play resumes, if the conditions still hold.
                        if (GameController.Instance.gameStatus == GameController.GameStatus.Playing || triggerWhenNotPlaying)
                        {
                            m_state = State.WaitingForAnyFalse;
                            ExecuteTrigger();
                        }
                    }
                    break;
                case State.WaitingForAnyFalse:
                    if (!conditionsAreTrue)
                    {
                        m_state = State.WaitingForTrue;
                    }
                    break;
                default:
                    FENVEVEX.Log.Error("Unhandled case");
                    break;
            }
        }

        public void ExecuteTrigger()
        {
            // Plays the first tag, with priority and forced flag as set in the inspector and
            // Awake.
            PlayClipsManager.PlayClip(splittedTags[0], priority, forcePlayClip);
        }

        public bool EvaluateConditions()
        {
            // With no conditions the result stays true, so the trigger fires on the first eligible
            // frame. The loop stops at the first false, so later conditions are not evaluated that
            // frame.
            bool result = true;
            for (int i = 0; i < conditions.Length; i++)
            {
                if(!conditions[i].Evaluate())
                {
                    result = false;
                    break;
                }
            }
            return result;
        }
    }
}
