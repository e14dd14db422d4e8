// Stand-in for the Unity engine's Sprite (engine API used by src/; not the engine's code).
// A blank placeholder: it keeps only the size and pivot it was made with, as its bounds.

namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		Sprite()
		{
		}

		// Local bounds in world units: rect size over pixels per unit, centred by the pivot (0..1 of the rect).
		public Bounds bounds { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
			Vector3 center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f);
			return new Sprite { bounds = new Bounds(center, size) };
		}
	}
}
