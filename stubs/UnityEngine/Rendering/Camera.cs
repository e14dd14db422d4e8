// Stand-in for the Unity engine's Camera (engine API used by src/; not the engine's code).
// A perspective camera looking along its transform's forward (+z); the aspect follows Screen.
// Viewport z is the distance along forward, as in Unity.

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;

		public float aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		// Only set while a camera renders, which the stand-in never does.
		public static Camera current
		{
			get { return null; }
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = local.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector3(
				0.5f + local.x / (2f * halfHeight * aspect),
				0.5f + local.y / (2f * halfHeight),
				local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 local = new Vector3(
				(position.x - 0.5f) * 2f * halfHeight * aspect,
				(position.y - 0.5f) * 2f * halfHeight,
				position.z);
			return transform.position + transform.rotation * local;
		}
	}
}
