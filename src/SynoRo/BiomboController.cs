/*
 * Picks one of several animator controllers at random, weighted by priority, on Awake, then plays
 * an entry and exit sequence as the player's vehicle passes through its trigger. On entry the
 * vehicle switches to cinematic mode moving at m_vehicleVelocity. On exit cinematic mode ends and
 * the BoxCollider2D is disabled, so the sequence runs only once.
 */
using System;
using UnityEngine;

namespace SynoRo
{
	public class BiomboController : MonoBehaviour
	{
		private Animator m_animator;
		
		public Vector2 m_vehicleVelocity;

		public OverrideAniController[] resolutions;

		private bool m_isPlayerInside;

		[Serializable]
		public class OverrideAniController
		{
			public float priority = 1f;
			private float priority_Normalized;

			public RuntimeAnimatorController overrideController;

			public float priorityNormalized {
				get { return priority_Normalized; }
				set { priority_Normalized = value; }
			}
		}

		private void Awake()
		{
			m_animator = GetComponent<Animator>();

			float priorityTot = 0f;

			// Lifetime-constant portion of the computation.

			for (int i = 0; i < resolutions.Length; i++)
			{
				priorityTot += resolutions[i].priority;
			}

			float prioritySoFar = 0f;

			// Stores cumulative shares, e.g. priorities 1 and 3 give 0.25 and 1.0, which
			// SelectResolution searches in order.
			for (int i = 0; i < resolutions.Length; i++)
			{
				prioritySoFar += resolutions[i].priority;
				resolutions[i].priorityNormalized = prioritySoFar / priorityTot;
			}

			m_animator.runtimeAnimatorController = SelectResolution();
		}

		private void OnTriggerEnter2D(Collider2D coll)
		{
			if (!m_isPlayerInside && CollisionWithPlayer(coll))
			{
				VehicleController playerVehicleController = GameController.Instance.PlayerVehicleController;
				
				playerVehicleController.CinematicModeVelocity = m_vehicleVelocity;
				playerVehicleController.CinematicModeEnabled = true;
								
				m_animator.SetTrigger("Enter");
								
				m_isPlayerInside = true;
			}
		}
		
		private void OnTriggerExit2D(Collider2D coll)
		{
			if (CollisionWithPlayer(coll))
			{
				VehicleController playerVehicleController = GameController.Instance.PlayerVehicleController;

				playerVehicleController.CinematicModeEnabled = false;
				
				m_animator.SetTrigger("Leave");

				BoxCollider2D collider = GetComponent<BoxCollider2D>();
				collider.enabled = false;
			}
		}

		private bool CollisionWithPlayer(Collider2D coll)
		{
			bool withPlayer = false;

			VehicleController player =
				coll.gameObject.transform.parent.GetComponent<VehicleController>();

			if (player == GameController.Instance.PlayerVehicleController) {
				withPlayer = true;
			}

			return withPlayer;
		}

		private RuntimeAnimatorController SelectResolution()
		{
			float val = UnityEngine.Random.Range (0f, 1f);

			// Stays 0 if no share matches, e.g. when all priorities are zero and the shares are
			// NaN; an empty resolutions array makes the final lookup throw.
			int selected = 0;

			for (int i = 0; i < resolutions.Length; i++)
			{
				if (val <= resolutions[i].priorityNormalized)
				{
					selected = i;
					break;
				}
			}

			return resolutions[selected].overrideController;
		}
	}
}
