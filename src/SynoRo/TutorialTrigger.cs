/*
 * Shows the named tutorial billboard through TutorialController while something is inside this 2D
 * trigger and hides it on exit; TutorialController.Instance must exist.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SynoRo;

using FENVEVEX;

namespace SynoRo
{
    public class TutorialTrigger : MonoBehaviour
    {
        [Tooltip("The name of the GameObject that contains the tutorial billboard. This billboard will be made visible while the player remains inside the trigger.")]
        public string m_billboardName;

        public void OnTriggerEnter2D()
        {
            TutorialController.Instance.SetBillboardEnabled(m_billboardName, true);
        }

        public void OnTriggerExit2D()
        {
            TutorialController.Instance.SetBillboardEnabled(m_billboardName, false);
        }
    }
}
