using UnityEngine;

namespace SynoRo
{
	/// <summary>
	/// FollowCamera.
	/// 
	/// Whereas CameraRig is a modified copy of Unity's Camera Rig to follow the vehicle, this class is the actual
	/// Main Camera's class. This is responsible for the second, separate game camera effect, where the player's vehicle
	/// is intentionally "locked" to a specific position on the screen determined by the current CameraSettings.
	/// It also contains logic for managing camera zoom, blending towards specific settings or as a function of
	/// velocity.
	/// 
	/// See also: CameraSettings, VehicleController, CameraRig
	/// 
	/// Please contact any member of the Core Team with concerns.
	/// </summary>
	public class FollowCamera : MonoBehaviour
	{
		/// <summary>
		/// Reference safe frame: 2048/100 = 20.48 world units wide at 16:9, so 20.48 / 1.777 =
		/// 11.52 high.
		/// </summary>
		public static readonly float aspectRatioRef = 16f / 9f; // Changing the aspect ratio changes the horizontal width of the safeframe. Vertical remains constant.
		public static readonly float screenWidthRef = 2048f / 100f;
		public static readonly float screenHeightRef = screenWidthRef / aspectRatioRef; // Changing the aspect ratio changes the vertical height of the safeframe. Horizontal remains constant. 
		
		[SerializeField]
		private CameraSettings m_settings;
		public CameraSettings Settings
		{
			get { return m_settings; }
			set 
			{ 
				// Captures the position currently shown, mid-blend or not, so switching settings
				// never jumps the camera.
				m_originalLockPosition = BlendLockPosition(m_lockPositionBlendingTimer); // Start blend anim no matter when the Settings are updated.
				m_settings = value; 
				// Zero restarts the blend from the captured position towards the new settings over
				// LOCK_POSITION_BLENDING_DURATION.
				m_lockPositionBlendingTimer = 0.0f; // Triggers a blending from "current" (the value we get from the latest BlendLockPosition) to new.
			}
		}

		private VehicleController m_target;
		public VehicleController Target
		{
			get { return m_target; }
			set { m_target = value; }
		}
		public Camera Camera
		{
			get;
			private set;
		}

		[Tooltip("How much world is visible horizontally when the camera's zoom is set to 1. In world units.")]
		public float m_visibleWorldWidthAtZoom1 = 30f;

		private float m_originalFovAt16_9; // We want to keep the same FOV, even if the aspect ratio changes: when it changes, we move the camera along Y to keep the same FOV.
		private Vector3 m_offsetDueToAspectRatio;
		private float m_originalZ;



		// Update every frame. Responsible for handling turbo blending/transitioning:
		private float m_lockSpeed;
		private float m_lockLambda; // Normalized [0, 1] value to blend between default and turbo cam.

		/// <summary>
		/// Starts far above the blend duration so no blend runs before Settings is first assigned.
		/// </summary>
		private float m_lockPositionBlendingTimer = 1000.0f;
		private static readonly float LOCK_POSITION_BLENDING_DURATION = 2.0f; // [seconds]
		private Vector2 m_originalLockPosition;

		private float m_freezeTimer;


		// Force Y:
		private bool m_isYForced;
		private float m_forcedYPosition;
		private float m_forcedYBlendingTimer = 1000.0f;
		private float m_lastForcedY;
		

		// Zoom:
		private float m_zoom = 1.0f;


		// Safe frame hit detection:
		private float m_normalizedSafeFrameHeight; 

		public Transform m_aspectRatioCorrector;

		public void SetForcedY(bool enable, float forcedY)
		{
			// We want smooth transitions in and out of this state:
			if (enable != m_isYForced)
			{
				m_forcedYBlendingTimer = 0.0f;
			}

			// Keeps the previous forced Y as the start point when blending out of the forced
			// state.
			m_lastForcedY = m_forcedYPosition;
			m_isYForced = enable;
			m_forcedYPosition = forcedY;
		}

		/// <summary>
		/// Scales the 16:9 FOV by the zoom, then widens or narrows the vertical FOV so the visible
		/// height follows the current aspect. Example: at 4:3 with width 30, the 16:9 factor is
		/// 16.875 and the final one 22.5, so height grows by 22.5 / 16.875 = 1.33.
		/// </summary>
		public float Zoom
		{
			get
			{
				return m_zoom;	
			}
			set
			{
				m_zoom = value;

				float fov16_9 = m_originalFovAt16_9 * m_zoom;
				// Camera z is assumed negative, looking towards positive z; distance to the z = 0
				// plane is -z.
				float visibleHeight16_9 = 2f * (-transform.position.z) * Mathf.Tan((fov16_9 * 0.5f) * Mathf.Deg2Rad);
				float visibleAspectRatio16_9 = m_visibleWorldWidthAtZoom1 / aspectRatioRef;
				float visibleAspectRatioFinal = m_visibleWorldWidthAtZoom1 / Camera.aspect;
				float visibleCmHeight = visibleHeight16_9 * (visibleAspectRatioFinal / visibleAspectRatio16_9);

				Camera.fieldOfView = Mathf.Rad2Deg * (2f * Mathf.Atan(visibleCmHeight * 0.5f / (-transform.position.z)));
			}
		}

		public void Awake()
		{
			Camera = GetComponent<Camera>();

			m_originalFovAt16_9 = Camera.fieldOfView;
			m_offsetDueToAspectRatio = Vector3.zero;
			m_originalZ = transform.position.z;

			// Safe frame height as a fraction of the viewport; values above 1 mean the safe frame
			// is taller than the screen.
			m_normalizedSafeFrameHeight = Camera.aspect / aspectRatioRef;
		}

		public void Update()
		{
			AdjustCameraDueToAspectRatio();
			UpdateDrivingMode();
		}

		/// <summary>
		/// Update the FOV and screen-relative position.
		/// </summary>
		private void AdjustCameraDueToAspectRatio()
		{
			// Reapplies the zoom every frame so the FOV also follows aspect changes and writes to
			// m_zoom from elsewhere.
			Zoom = m_zoom; // PATCH Since this is not being applied when modified from other scripts.
			m_normalizedSafeFrameHeight = Camera.aspect / aspectRatioRef;

			float visibleAspectRatio16_9 = m_visibleWorldWidthAtZoom1 / aspectRatioRef;
			float visibleAspectRatioFinal = m_visibleWorldWidthAtZoom1 / Camera.aspect;
			// Half the difference in visible height between the current aspect and 16:9, used to
			// shift the camera and counter-shift the corrector.
			m_offsetDueToAspectRatio = new Vector3(0, (visibleAspectRatioFinal - visibleAspectRatio16_9) * 0.5f, 0);

			Vector3 pos = m_aspectRatioCorrector.transform.localPosition;
			pos.y = -m_offsetDueToAspectRatio.y;
			m_aspectRatioCorrector.transform.localPosition = pos;
		}

		/// <summary>
		/// When player falls from ramp, this FOV is blended to make it easier to see the player first.
		/// </summary>
		private float CalculateReferenceFov()
		{
			float visibleAspectRatioFinal = m_visibleWorldWidthAtZoom1 / Camera.aspect; // Zoom == 1 in reference cases.
			return Mathf.Rad2Deg * (2f * Mathf.Atan(visibleAspectRatioFinal * 0.5f / ( - transform.position.z )));
		}

		// Called every frame by the camera, but only affects camera position and zoom when a target is set.
		// This function is responsible for changing the camera's zoom and position to be fixed based on the CameraSettings.
		private void UpdateDrivingMode()
		{
			
			if (Target != null)
			{
				// 1. Zoom:
				// a. Calculate the zoom based off the vehicle's velocity, zoomNotches and lerp method below if there are 2+ zoomNotches.
				float velocityZoom = 0f;
				// Zero notches leaves velocityZoom at 0, so the zoom eases towards 0.
				if (m_settings.zoomNotches.Length == 1)
				{
					velocityZoom = m_settings.zoomNotches[0].zoom;
				} 
				else if (m_settings.zoomNotches.Length >= 2)
				{
					CameraSettings.ZoomNotch[] notches = m_settings.zoomNotches;
					float routeRelativeVelocity = Target.VehiclePhysics.WorldVelocity.magnitude;

					// Notches must be sorted by ascending speed; outside the first and last speeds
					// the zoom is clamped to their values.
					if (routeRelativeVelocity <= notches[0].speed)
					{
						velocityZoom = notches[0].zoom;
					}
					else if (routeRelativeVelocity >= notches[notches.Length - 1].speed)
					{
						velocityZoom = notches[notches.Length - 1].zoom;
					}
					else
					{
						int start = 0, end = 0;
						for (int i = 1; i < notches.Length; i++)
						{
							if (routeRelativeVelocity <= notches[i].speed)
							{
								start = i - 1;
								end = i;
								break;
							}
						}

						// Example: notches (10, 1) and (20, 2) at speed 15 give t = 0.5 and zoom
						// 1.5.
						velocityZoom = Mathf.Lerp(notches[start].zoom, notches[end].zoom, (routeRelativeVelocity - notches[start].speed) / (notches[end].speed - notches[start].speed));
					}
				}

				// b. Zoom using the calculated estimate value.
				Zoom = Mathf.Lerp(Zoom, velocityZoom, m_settings.zoomHardness * Time.deltaTime);

				// 2. Freeze delay, lock position transition, turbo transition:
				bool vehicleGrounded = Target.VehiclePhysics.Grounded;
				// The airborne timer resets on touchdown; once it passes freezeAfterTimeInMidAir
				// the turbo blend stops changing.
				m_freezeTimer = vehicleGrounded ? 0f : m_freezeTimer + Time.deltaTime;
				if (vehicleGrounded || m_freezeTimer < m_settings.m_turboMode.freezeAfterTimeInMidAir) 
				{
					// a. Calculate lockSpeed.
					float brakeMultiplier = Target.VehiclePhysics.Input.braking ? m_settings.m_turboMode.multiplierWhileBraking : 1f;
					float turboSpeedDiff = Target.VehiclePhysics.WorldVelocity.x - Target.VehiclePhysics.m_speedNeededForCameraTransition;
					// Accelerates towards turbo framing only with turbo on and enough forward
					// speed; otherwise it falls back, faster while braking.
					float lockAcceleration = (Target.VehiclePhysics.IsTurboActive && turboSpeedDiff >= 0f) ? m_settings.m_turboMode.transitionAcceleration : -m_settings.m_turboMode.transitionAcceleration * brakeMultiplier;
					float maxLockSpeed = m_settings.m_turboMode.transitionSpeed * brakeMultiplier;

					m_lockSpeed += lockAcceleration * Time.deltaTime;

					m_lockSpeed = Mathf.Clamp(m_lockSpeed, -maxLockSpeed, maxLockSpeed);

					// b. Use lockSpeed to calculate lockLambda.
					m_lockLambda += m_lockSpeed * Time.deltaTime + 0.5f * lockAcceleration * Time.deltaTime * Time.deltaTime;

					// Clamp:
					if (m_lockLambda <= 0.0f || m_lockLambda >= 1.0f)
					{
						m_lockLambda = Mathf.Clamp01(m_lockLambda);
						// Speed is cleared at either end so lambda does not keep pushing past the
						// limit.
						m_lockSpeed = 0.0f;
					}
				} 
				else
				{
					m_lockSpeed = 0f;
				}



				// 3. Recalculate locked viewport position:
				m_lockPositionBlendingTimer = Mathf.Min(m_lockPositionBlendingTimer + Time.deltaTime, LOCK_POSITION_BLENDING_DURATION);
				Vector2 lockPosition = BlendLockPosition(m_lockPositionBlendingTimer);

				// 4. Recalculate absolute position of player target:
				Vector3 newCameraPosition = CalculateLockedWorldPosition(lockPosition, new Vector3(-Target.LocalBounds.extents.x, 0, 0));

				// Force Y
				{
					const float forcedYBlendingDuration = 2.0f; // [seconds]

					m_forcedYBlendingTimer += Time.deltaTime;

					// Blends towards the forced Y when entering, or from the last forced Y back to
					// follow when leaving, over 2 seconds.
					if (m_forcedYBlendingTimer < forcedYBlendingDuration)
					{
						float t = m_forcedYBlendingTimer / forcedYBlendingDuration;

						// Interpolate
						newCameraPosition.y = m_isYForced ? 
													Mathf.SmoothStep(newCameraPosition.y, m_forcedYPosition, t) : 
													Mathf.SmoothStep(m_lastForcedY, newCameraPosition.y, t);
					}
					else
					{
						// Make it exact
						newCameraPosition.y = m_isYForced ? m_forcedYPosition : newCameraPosition.y;
						// Timer is capped so a later SetForcedY toggle restarts the blend from a
						// known value.
						m_forcedYBlendingTimer = forcedYBlendingDuration;
					}
				}

				transform.position = newCameraPosition + m_offsetDueToAspectRatio;
			}
		}

		/// <summary>
		/// Input the viewport position where the rigidbody's position should be while we override the automatic lerps caused by camera mode switching.
		/// Updated so that the offsetFromTarget is given, and input as any vehicle-relative position.
		/// </summary>
		private Vector3 CalculateLockedWorldPosition (Vector3 lockedviewportPosition, Vector3 offsetFromTarget)
		{
			// Position of reference in the locked viewport giving a perceived smooth lerp.
			Vector3 lockPos = lockedviewportPosition;
			lockPos.z = m_originalZ;

			Vector3 viewportCentre = new Vector3 (0.5f, 0.5f, m_originalZ);


			// Offset between the lock point and the viewport centre at the camera's depth, in
			// world units; the camera moves by it so the target appears at the lock point.
			Vector3 viewportDelta = Camera.ViewportToWorldPoint (lockPos) - Camera.ViewportToWorldPoint (viewportCentre);

			Vector3 newPosition = Target.transform.position + offsetFromTarget + viewportDelta;
			newPosition.z = m_originalZ;

			return newPosition;
		}

		/// <summary>
		/// Lerp from the original lock viewport position to the desired one, according to the current settings and turbo blend.
		/// </summary>
		private Vector2 BlendLockPosition (float blendTimer)
		{
			Vector2 reqLockPos;
			// Turbo blending changes only x; y always comes from the settings.
			Vector2 blendedLockPos = new Vector2 (Mathf.Lerp (Settings.targetLockViewportPosition.x, Settings.m_turboMode.viewportPosition, m_lockLambda), Settings.targetLockViewportPosition.y);
			if (blendTimer < LOCK_POSITION_BLENDING_DURATION)
			{
				float t = blendTimer / LOCK_POSITION_BLENDING_DURATION;
				reqLockPos = new Vector2(Mathf.SmoothStep(m_originalLockPosition.x, blendedLockPos.x, t), Mathf.SmoothStep(m_originalLockPosition.y, blendedLockPos.y, t));
			} 
			else 
			{
				reqLockPos = blendedLockPos;
			}

			return reqLockPos;
		}

		/// <summary>
		/// Returns the frustum's height at the given distance from the camera.
		/// </summary>
		public float GetFrustumHeightForObject(float objectZ) 
		{
			float frustumHeight = 0f;
			float cameraZ = Camera.transform.position.z;
			// Positive only for objects in front of a camera at lower z.
			float distance = objectZ - cameraZ;
			frustumHeight = 2f * distance * Mathf.Tan(Mathf.Deg2Rad * (Camera.fieldOfView * 0.5f));

			return frustumHeight;
		}
			
		/// <summary>
		/// Returns the frustum's width at the given distance from the camera.
		/// </summary>
		public float GetFrustumWidthForObject(float objectZ)
		{
			float frustumHeight = GetFrustumHeightForObject(objectZ);
			float frustumWidth = 0f;

			frustumWidth = frustumHeight * Camera.aspect;

			return frustumWidth;
		}

		/// <summary>
		/// Is point on the camera's safeframe.
		/// </summary>
		public bool IsInSafeframe(Vector3 point)
		{
			Vector2 vp = (Vector2)Camera.WorldToViewportPoint (point);
			// Horizontally the whole viewport counts; vertically only the band centred on the
			// middle with the safe frame height.
			if (vp.x < 0 || vp.x > 1 ||
				vp.y < 0.5f - m_normalizedSafeFrameHeight / 2f || vp.y > 0.5f + m_normalizedSafeFrameHeight / 2f) 
			{
				return false;
			}
			return true;
		}

		public void OnDrawGizmosSelected () 
		{
			Camera cam = Camera.current.GetComponent<Camera>();

			float markerHalfWidth = 0.05f;
			float markerHalfHeight = markerHalfWidth * cam.aspect;

			Gizmos.color = Color.red;
			Vector3 from = cam.ViewportToWorldPoint(Settings.targetLockViewportPosition - new Vector2(markerHalfWidth, 0f) );
			Vector3 to = cam.ViewportToWorldPoint(Settings.targetLockViewportPosition + new Vector2(markerHalfWidth, 0f)  );
			from.z = cam.nearClipPlane;
			to.z = cam.nearClipPlane;
			Gizmos.DrawLine(from, to);

			from = cam.ViewportToWorldPoint( Settings.targetLockViewportPosition - new Vector2(0f, markerHalfHeight) );
			to = cam.ViewportToWorldPoint( Settings.targetLockViewportPosition + new Vector2(0f, markerHalfHeight) );
			from.z = cam.nearClipPlane;
			to.z = cam.nearClipPlane;
			Gizmos.DrawLine(from, to);
		}
	}
}
