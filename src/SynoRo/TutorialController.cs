/*
 * Runs the tutorial level's scripted ending. Awake registers a single instance and hides every
 * billboard and the container's button, and Start hides the influencer passenger and listens for
 * vehicle damage. The first bullet hit suspends victory and loss checks, wrecks the player
 * vehicle, sends enemies to their exit path and pans the camera to the influencer impostor. It
 * then plays a clip, shows the finished billboard and finally reveals the button; EndTutorial
 * restores the checks and notifies the game controller. Billboards are children of
 * m_billboardContainer and are found by name.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using SynoRo;

using FENVEVEX;

namespace SynoRo
{
    public class TutorialController : MonoBehaviour
    {
        /// <summary>
        /// Only the first instance to wake is kept; later ones just log an error, and Instance
        /// keeps pointing to the first.
        /// </summary>
        private static TutorialController m_uniqueInstance;

        public static TutorialController Instance
        {
            get
            {
                return m_uniqueInstance;
            }
        }

        public GameObject m_billboardContainer;
        public GameObject m_influencerImpostor;
        public float m_delayBeforeFocusOnInfluencer = 1.0f;
        public float m_focusOnInfluencerDuration = 5.0f;
        public Vector2 m_focusOnInfluencerOffset = Vector2.zero;
        public string m_encounterPlayClipTag;
        public float m_encouterCameraZoomTarget = 1f;
        private bool m_playingEncounterCutscene;

        public void Awake()
        {
            if (m_uniqueInstance == null)
            {
                m_uniqueInstance = this;
            }
            else
            {
                Debug.LogError("There are two or more instances of the TutorialController component. There can be only one of them.");
            }

            // Every direct child starts hidden; TutorialTrigger and the cutscene enable them by
            // name later.
            for (int childIndex = 0; childIndex < m_billboardContainer.transform.childCount; ++childIndex)
            {
                GameObject tutorialBillboard = m_billboardContainer.transform.GetChild(childIndex).gameObject;
                tutorialBillboard.SetActive(false);
            }

            // The true argument includes inactive objects, so the first Button is still found
            // after the billboards above were hidden.
            m_billboardContainer.GetComponentInChildren<Button>(true).gameObject.SetActive(false);
        }

        public void Start()
        {
            // Hides the influencer seated in the player vehicle, if any, so only the impostor is
            // seen.
            PassengerController influencerController = GameController.Instance.PlayerVehicleController.Seats[SeatRole.Influencer].Passenger;
            if (influencerController != null)
            {
                influencerController.gameObject.SetActive(false);
            }

            GameController.Instance.VehicleTookDamage.AddListener(OnVehicleTookDamage);

            UIEvents.HUDEvents.TutorialBegin.Invoke();
        }

        public GameObject FindBillboard(string billboardName)
        {
            GameObject tutorialBillboard = null;

            if (m_billboardContainer != null)
            {
                // Transform.Find matches a direct child name or a slash path. A missing container
                // or name yields null.
                Transform tutorialBillboardTransform = m_billboardContainer.transform.Find(billboardName);
                tutorialBillboard = tutorialBillboardTransform != null ? tutorialBillboardTransform.gameObject : null;
            }

            return tutorialBillboard;
        }

        public void SetBillboardEnabled(string billboardName, bool enable)
        {
            GameObject tutorialBillboard = FindBillboard(billboardName);
            if (tutorialBillboard != null)
            {
                tutorialBillboard.SetActive(enable);
            }
        }

        private void OnVehicleTookDamage(int damageSourceAsInt)
        {
            VehicleDamage.DamageSource damageSource = (VehicleDamage.DamageSource)damageSourceAsInt;

            // The flag means only the first bullet hit starts the cutscene, and other damage
            // sources are ignored. Victory and loss checks are turned off first, so the wreck
            // below does not end the level.
            if (m_playingEncounterCutscene == false && damageSource == VehicleDamage.DamageSource.Bullet)
            {
                GameController.Instance.CheckVictoryAndLossConditionsEnabled = false;
                StartCoroutine(DoEncounterWithInfluencerCutScene());
                m_playingEncounterCutscene = true;
            }
        }

        private IEnumerator DoEncounterWithInfluencerCutScene()
        {
            GameController.Instance.PlayerVehicleController.Wreck();

            foreach (EnemyController enemyController in GameController.Instance.Enemies)
            {
                if (enemyController != null && enemyController.isActiveAndEnabled)
                {
                    // Only enemies that still exist and are active are redirected.
                    enemyController.Path = EnemyController.ExitPath;
                }
            }

            yield return new WaitForSeconds(m_delayBeforeFocusOnInfluencer);

            FollowCamera focusCamera = GameController.Instance.Camera;
            // Clearing the target stops the camera from following, so the pan below controls it.
            focusCamera.Target = null;

            Vector3 originalPosition = focusCamera.transform.position;
            Vector3 targetPosition = m_influencerImpostor.transform.position + (Vector3)m_focusOnInfluencerOffset;

            float lambda = 0;
            do
            {
                // lambda advances by frame time over the duration. For example, 5 seconds at 60
                // frames per second adds about 0.0033 per frame, about 300 frames. Clamp01 makes
                // the last frame land exactly on the target.
                lambda = Mathf.Clamp01(lambda + (Time.deltaTime / m_focusOnInfluencerDuration));

                Vector3 newPosition;
                newPosition.x = Mathf.SmoothStep(originalPosition.x, targetPosition.x, lambda);
                newPosition.y = Mathf.SmoothStep(originalPosition.y, targetPosition.y, lambda);
                // Only x and y are animated; the camera keeps its depth.
                newPosition.z = focusCamera.transform.position.z;

                focusCamera.transform.position = newPosition;
                // Each frame the zoom closes a fraction of the remaining gap, scaled by
                // zoomHardness, so it need not reach the target when the pan ends.
                focusCamera.Zoom = Mathf.Lerp(focusCamera.Zoom, m_encouterCameraZoomTarget, focusCamera.Settings.zoomHardness * Time.deltaTime);

                yield return null;

            } while (lambda < 1);

            // After the clip starts, the finished billboard appears three seconds in, and the
            // button appears only once playback stops.
            PlayClipsManager.PlayClip(m_encounterPlayClipTag, 10f, false);
            yield return new WaitForSeconds(3f);
            Instance.SetBillboardEnabled("TutorialFinished", true);

            yield return new WaitUntil(() => { return PlayClipsManager.Instance.IsPlaying() == false; });

            m_billboardContainer.GetComponentInChildren<Button>(true).gameObject.SetActive(true);
        }

        public void EndTutorial()
        {
            // Undoes the suspension of victory and loss checks made when the cutscene began.
            GameController.Instance.CheckVictoryAndLossConditionsEnabled = true;
            GameController.Instance.NotifyTutorialEnded();
        }
    }
}
