// Stand-in for the Unity engine's Renderer, SpriteRenderer and MeshRenderer (engine API used by src/; not the engine's code).
// Nothing is drawn: renderers keep their settings, and bounds come from the sprite and the transform.

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_material;

		public int sortingOrder { get; set; }

		public Material material
		{
			get
			{
				if (m_material == null)
				{
					m_material = new Material();
				}
				return m_material;
			}
			set { m_material = value; }
		}

		// World-space box around the local bounds as placed by the transform.
		public Bounds bounds
		{
			get
			{
				Bounds local = localBounds;
				Vector3 min = Vector3.zero, max = Vector3.zero;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3(
						(i & 1) == 0 ? local.min.x : local.max.x,
						(i & 2) == 0 ? local.min.y : local.max.y,
						(i & 4) == 0 ? local.min.z : local.max.z);
					Vector3 world = transform.TransformPoint(corner);
					min = i == 0 ? world : Vector3.Min(min, world);
					max = i == 0 ? world : Vector3.Max(max, world);
				}
				Bounds result = new Bounds();
				result.SetMinMax(min, max);
				return result;
			}
		}

		internal virtual Bounds localBounds
		{
			get { return new Bounds(Vector3.zero, Vector3.zero); }
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }

		internal override Bounds localBounds
		{
			get { return sprite != null ? sprite.bounds : base.localBounds; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}
}
