/*
 * Drives a collectible item which, once configured as a drop, rises in a fixed direction toward a
 * height tied to the camera frustum. It then switches to a falling state through the animator's
 * Fall trigger and checks each frame for player terrain below it; on contact it reparents beside
 * the camera and plays Stop. Subclasses give the item type and the collect behaviour, and Collect
 * runs that hook before playing the collect animation.
 */
using UnityEngine;

namespace SynoRo
{
	[RequireComponent( typeof(Animator) )]
	public abstract class ItemController : MonoBehaviour
	{
		float speedDown = 0.7f;
		public float speedUp = 20;
		bool isDroppable = false;
		bool isFalling = false;

		[Range(0f, 1f)]
		public float HeightLimitFactor;
		float hLimit;

		Vector3 targetPos = Vector3.zero;
		Vector3 vTranslate = Vector3.zero;

		Animator animator;
		public abstract ItemType ItemType { get; }

		public virtual void Awake()
		{
			animator = GetComponent<Animator>();
			// The animator stays off until the item is dropped or collected.
			animator.enabled = false;
		}
	
		void Update()
		{
			if (isDroppable)
				DropLogic();
		}
	
		public void ConfigAsDroppableItem()
		{
			animator.enabled = true;
			targetPos = GetTargetPosition();
			// The target has x and z of zero and y at half the frustum height. Example: a frustum
			// height of 10 gives a target y of 5, and with a factor of 0.6 the rise ends at local
			// y 3.
			hLimit = targetPos.y * HeightLimitFactor;
			// Flattening z before normalizing keeps the rise in the x-y plane, and speedUp alone
			// sets its pace.
			vTranslate = (targetPos - transform.localPosition);
			vTranslate.z = 0;
			vTranslate = vTranslate.normalized;
			
			Rigidbody2D rb = gameObject.AddComponent<Rigidbody2D>();
			rb.isKinematic = true;
			
			isDroppable = true;
		}

		void DropLogic()
		{
			Vector3 pos = transform.position;
			if (isFalling)
			{
				int terrainMask = LayerMask.GetMask("Player Terrain");
				// Casts a 2 by 2 box straight down, only as far as speedDown and only against the
				// Player Terrain layer.
				RaycastHit2D hit = Physics2D.BoxCast(new Vector2(pos.x, pos.y), new Vector2(2, 2), 0, new Vector2(0, -1), speedDown, terrainMask);
				if (hit.collider != null)
				{
					FollowCamera gCamera = GameController.Instance.Camera;
					transform.parent = null;
					transform.parent = gCamera.transform.parent;

					isFalling = false;
					isDroppable = false;
					animator.SetTrigger("Stop");
				}
			}
			else if (transform.localPosition.y >= hLimit)
			{
				// The falling state does no movement here; it only looks for terrain each frame.
				isFalling = true;
				animator.SetTrigger("Fall");
			}
			else 
			{
				// The rise moves the world position, while the height check above reads the local
				// position.
				pos = pos + vTranslate * speedUp * Time.deltaTime;
				transform.position = pos;
			}
		}
	
		public void Collect()
		{
			OnItemCollected();
			animator.enabled = true;
			animator.SetTrigger("Collect");
		}
		
		public abstract void OnItemCollected();
		
		Vector3 GetTargetPosition()
		{
			Vector3 targetPos = Vector3.zero;
			
			float height = GameController.Instance.Camera.GetFrustumHeightForObject(transform.position.z);
			targetPos.y = height / 2;
			return targetPos;
		}

		public void Die()
		{
			Destroy(gameObject);
		}
	}
}
