using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace FENVEVEX {
	/// <summary>
	/// Pages are the first `screens` children of the content, so the content needs at least that
	/// many children.
	/// </summary>
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollSnapper : MonoBehaviour, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IEndDragHandler {
		[Tooltip("How many screens or pages are there within the content (steps)")]
		public int screens = 1;
		
		[Tooltip("Snap horizontally")]
		public bool snapInH = true;
		
		[Tooltip("Snap vertically")]
		public bool snapInV = true;
		
		private ScrollRect scroll;
		
		private float scrollWidth;
		
		private float scrollHeight;
		
		/// <summary>
		/// Evenly spaced normalized positions from 0 to 1, one per page. With 5 screens the step is
		/// 0.25 and the points are 0, 0.25, 0.5, 0.75 and 1.
		/// </summary>
		private float[] points;
		
		// float between 0 and 1 representing the position step size.
		private float stepSize;
		
		public float velocityThreshold = 1500f;
		
		private bool decelH = false, decelV = false;
		
		private bool LerpH = false, LerpV = false;
		
		private float targetH, targetV;
		
		// All the screens in a List
		private List<GameObject> items;
		
		public float screenWidth;
		
		public float screenHeight;
		
		public bool useOwnElasticity;
		
		public float elasticity;

		void Awake() {
			// Initialization
			scroll = gameObject.GetComponent<ScrollRect>();
			RectTransform viewport = scroll.transform as RectTransform;
			// Read once here, this size bounds which pages ShouldRender keeps active.
			scrollWidth = viewport.rect.width;
			scrollHeight = viewport.rect.height;
			
			items = new List<GameObject>();
			
			CalculatePoints();
			ChildRender();
		}
		
		
		/// <summary>
		/// Horizontal takes precedence. Vertical deceleration is checked only when no horizontal
		/// deceleration is pending, and the vertical lerp only when no horizontal lerp runs.
		/// </summary>
		void Update() {
			// If for some reason the scroll screens doesn't equal the points, recalculate
			if (screens != points.Length && screens > 1) {
				CalculatePoints();
			}
			
			// This should be called every frame because we deactivate the visual content of off-screen pages
			// This saves loads of overdraw
			ChildRender();
			
			// If decelerating horizontally and below threshold
			if (decelH && Mathf.Abs(scroll.velocity.x) < velocityThreshold) {
				// We find out which point we should go to now based on current position, essentially doing a sort of raycast to find the correct target
				int i = FindNearest(scroll.horizontalNormalizedPosition, points);
				// When the scroll is still moving, FindNearest may pick a neighbouring page
				// instead.
				targetH = points[i];
				LerpH = true;
				decelH = false;
			} else if (decelV) {
				if (Mathf.Abs(scroll.velocity.y) < velocityThreshold) {
					int i = FindNearest(scroll.verticalNormalizedPosition, points);
					targetV = points[i];
					LerpV = true;
					decelV = false;
					
				}
			}
			
			if (LerpH) {
				// Each frame closes 10 / elasticity × deltaTime × decelerationRate of the gap.
				// Elasticity 0.1, deltaTime 0.016 and rate 0.135 give about 0.22. Mathf.Lerp
				// clamps this to 1, so zero elasticity jumps straight to the target.
				float prevElasticity = 0f;
				if (useOwnElasticity) {
					prevElasticity = elasticity;
				} else {
					prevElasticity = scroll.elasticity;
				}
				
				// We use an approximation for the parameters of the Lerp because the deceleration rate
				// or elasticity doesn't necessarily take a range of 0 to 1. That's why we do the clamp
				float smooth = scroll.inertia ? scroll.decelerationRate : 1f;
				// The target needs to be with respect to the lerp between current and target
				scroll.horizontalNormalizedPosition = Mathf.Lerp(scroll.horizontalNormalizedPosition, targetH, 
					10f/prevElasticity * Time.deltaTime * smooth);
				
				// When approximately equal we stop lerping
				if (Mathf.Approximately(scroll.horizontalNormalizedPosition, targetH)) {
					LerpH = false;
					decelH = false;
				}
			} else if (LerpV) {
				float prevElasticity = 0f;
				if (useOwnElasticity) {
					prevElasticity = elasticity;
				} else {
					prevElasticity = scroll.elasticity;
				}
				
				float smooth = scroll.inertia ? scroll.decelerationRate : 1f;
				scroll.verticalNormalizedPosition = Mathf.Lerp(scroll.verticalNormalizedPosition, targetV, 
					10f/prevElasticity * Time.deltaTime * smooth);
				
				if (Mathf.Approximately(scroll.verticalNormalizedPosition, targetV)) {
					LerpV = false;
					decelV = false;
				}
			}
		}
		
		/// <summary>
		/// With inertia, Update picks the target once speed drops below velocityThreshold; without
		/// inertia the snap starts now. Horizontal wins when both axes are enabled.
		/// </summary>
		public void OnEndDrag(UnityEngine.EventSystems.PointerEventData ped) {
			if (snapInH && scroll.horizontal) {
				// If inertia is enabled
				if (scroll.inertia) {
					// Stop lerping and enable deceleration
					LerpH = false;
					decelH = true;
				} else {
					// Change target to closest point
					targetH = points[FindNearest(scroll.horizontalNormalizedPosition, points)];
					LerpH = true;
					decelH = false;
				}
			} else if (snapInV && scroll.vertical) {
				// If inertia is enabled
				if (scroll.inertia) {
					// Stop lerping and enable deceleration
					LerpV = false;
					decelV = true;
				} else {
					// Change target to closest point
					targetV = points[FindNearest(scroll.verticalNormalizedPosition, points)];
					LerpV = true;
					decelV = false;
				}
			}
		}

		/// <summary>
		/// Any drag cancels pending snaps on both axes.
		/// </summary>
		public void OnDrag(UnityEngine.EventSystems.PointerEventData ped) {
			// When we drag we stop lerping and deceleration so we can scroll freely
			LerpH = false;
			LerpV = false;
			decelH = false;
			decelV = false;
		}
		
		private void CalculatePoints() {
			// A value of zero or less leaves a single point at 0 and no pages to show or hide.
			if (screens > 0) {
				// Initialize array and step size
				points = new float[screens]; 
				stepSize = screens == 1 ? 1 : 1f / (screens - 1);
				
				// Clear list
				items.Clear();

				float offset = 0f;
				if (snapInH) {
					// Update content size
					scroll.content.sizeDelta = new Vector2(screens * screenWidth, screenHeight);
					// Pages are offset by half a page, so with screenWidth 800 page 2 sits at x =
					// 2000. Only one axis is laid out, and it is vertical whenever snapInH is off.
					offset = screenWidth/2;
				} else {
					scroll.content.sizeDelta = new Vector2(screenWidth, screens * screenHeight);
					offset = screenHeight/2;
				}

				// Update child points
				for(int i = 0; i < screens; i++) {
					// Calculate position
					points[i] = i * stepSize;
					
					// Take children and update their position to their requisite values 
					// so they can be seen aligned properly
					items.Add(scroll.content.GetChild(i).gameObject);
					RectTransform childRectTransform = items[i].transform as RectTransform;
					childRectTransform.sizeDelta = new Vector2(screenWidth, screenHeight);
					if (snapInH) {
						childRectTransform.localPosition = new Vector2(i * screenWidth + offset, 0);
					} else {
						childRectTransform.localPosition = new Vector2(0, i * screenHeight + offset);
					}
				}
			} else {
				points = new float[1];
				items.Clear();
			}
		}
		
		
		private int FindNearest(float value, float[] points) {
			// Find closest point
			float distance = Mathf.Infinity;
			int n = 0;
			// Points ascend, so the scan stops once the distance starts growing.
			for (int i = 0; i < points.Length; i++) {
				float d = Mathf.Abs(points[i] - value);
				if (d < distance) {
					distance = d;
					n = i;
				}
				// if distance increases, we already missed the target, return the previous value.
				if (d > distance) {
					break;
				}
			}

			// snap
			if (scroll.velocity.magnitude > 20 && distance > 1f/(screens * 3f)) {
				// Flick bias: when the scroll moves faster than 20 and sits more than
				// 1/(screens·3) from the nearest point (1/12 with 4 screens), the target moves one
				// page along the motion. Negative velocity on either axis counts as moving toward
				// higher indices.
				int dir;
				if (scroll.velocity.x < 0 || scroll.velocity.y < 0) {
					dir = -1;
				} else {
					dir = 1;
				}
		
				if (dir > 0 && value <= points[n] && n > 0) {
					n--;
				} else if (dir < 0 && value >= points[n] && n < points.Length - 1) {
					n++;
				}
			}
			
			return n;
		}
		
		
		/// <summary>
		/// n must be a valid index into points, and the position changes at once without lerping.
		/// </summary>
		public void SnapToPoint(int n) {
			// Snap
			if (snapInH) {
				scroll.horizontalNormalizedPosition = points[n];
			} else {
				scroll.verticalNormalizedPosition = points[n];
			}
		}
		
		
		/// <summary>
		/// Runs every frame. Pages are toggled by world position within half the viewport size and
		/// half a page of this object's position, so a partly visible page stays shown.
		/// </summary>
		private void ChildRender() {
			// We need to disable pages outside the visible screen in order to prevent rendering overdraw
			for (int i = 0; i < items.Count; i++) {
				GameObject currentChild = items[i];
				if (ShouldRender(currentChild.transform)) {
					currentChild.SetActive(true);
				} else  {
					currentChild.SetActive(false);
				}
			}
		}
		
		
		private bool ShouldRender(Transform trans) {
			if (snapInH) {
				return trans.position.x > base.transform.position.x - (scrollWidth + screenWidth) / 2 && trans.position.x < base.transform.position.x + (scrollWidth + screenWidth) / 2;
			}
			return trans.position.y > base.transform.position.y - (scrollHeight + screenHeight) / 2 && trans.position.y < base.transform.position.y + (scrollHeight + screenHeight) / 2;
		}
	}
}
