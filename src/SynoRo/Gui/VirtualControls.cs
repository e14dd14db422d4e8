/*
 * Keeps the one live instance in a static property from Awake until OnDestroy. Static helpers use
 * it to test whether a GameObject is one of the three assigned buttons, and to find the topmost UI
 * object under a screen point. Picking raycasts through the GraphicRaycaster on this object or a
 * parent and reuses one result list between calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SynoRo.Gui
{
    public class VirtualControls : MonoBehaviour
    {
        /// <summary>
        /// Every static helper reads this, so they work only between Awake and OnDestroy; while it
        /// is null they throw.
        /// </summary>
        public static VirtualControls Instance { get; private set; }

        public GameObject m_acceleratorButton;
        public GameObject m_brakeButton;
        public GameObject m_turboButton;

        /// <summary>
        /// Cleared before each raycast so hits from an earlier pick never carry over.
        /// </summary>
        List<RaycastResult> m_raycastResults = new List<RaycastResult>();


        public void Awake()
        {
            Instance = this;
        }


        void OnDestroy()
        {
            Instance = null;
        }


        public static bool IsAcceleratorButton(GameObject go)
        {
            return go == Instance.m_acceleratorButton;
        }


        public static bool IsBrakeButton(GameObject go)
        {
            return go == Instance.m_brakeButton;
        }


        public static bool IsTurboButton(GameObject go)
        {
            return go == Instance.m_turboButton;
        }


        public static GameObject PickGameObject(Vector2 screenPoint)
        {
            return Instance.DoPickGameObject(screenPoint);
        }


        GameObject DoPickGameObject(Vector2 screenPoint)
        {
            GraphicRaycaster raycaster = GetComponentInParent<GraphicRaycaster>();

            PointerEventData pointer = new PointerEventData(null);
            pointer.position = screenPoint;

            m_raycastResults.Clear();
            raycaster.Raycast(pointer, m_raycastResults);

            // GraphicRaycaster returns hits sorted front to back, so the first entry is the
            // topmost object; with no hit the result is null.
            if (m_raycastResults.Count > 0 && m_raycastResults[0].isValid)
            {
                return m_raycastResults[0].gameObject;
            }
            else
            {
                return null;
            }
        }
    }
}
