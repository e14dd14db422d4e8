using System;
using UnityEngine;

namespace SynoRo
{
    /// <summary>
    /// Custom Condition: BackFlip Event.
    /// </summary>
    public class BackFlipCondition : BaseCondition
    {
        [Serializable]
        public enum BackFlipQty
        {
            One = 1,
            Two = 2,
            ThreeOrMore = 3
        }

        //The flip combo qty.
        public BackFlipQty quantity = BackFlipQty.One;//By default only 1 flip.

        /// <summary>
        /// When the event is received this is setted to true, then the Evaluate method consults this variable
        /// and reset it to false, then if this was true is returned.
        /// </summary>
        private bool m_conditionMet;

        /// <summary>
        /// Control the first BackFlip event detected.
        /// </summary>
        private bool m_waitingForStart;

        void Start()
        {
            GameController.Instance.BackFlipDetected.AddListener(OnBackFlip);
        }

        /// <summary>
        /// The flag is consumed on read, so each matching flip makes exactly one Evaluate call
        /// return true.
        /// </summary>
        public override bool Evaluate()
        {
            if (GameController.Instance != null)
            {
                if (m_conditionMet)
                {
                    m_conditionMet = false;
                    return true;
                }
                return m_conditionMet;
            }

            return false;
        }

        public void OnBackFlip(int comboCount)
        {
            // After a match, later events in the same combo with a higher count are ignored until
            // the combo restarts with a lower count. This stops one long combo from firing the
            // goal again.
            bool comboAlreadyMet = m_waitingForStart && comboCount > (int)quantity;
            if (!comboAlreadyMet)
            {
                m_waitingForStart = false;

                // Limit the back-flip count to 1, 2 or 3.
                comboCount = Mathf.Clamp(comboCount, 1, 3);
                if (comboCount == (int)quantity)
                {
                    m_waitingForStart = true;
                    m_conditionMet = true;
                }
            }
        }
    }
}
