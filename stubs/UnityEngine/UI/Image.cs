// Stand-in for the Unity engine's UI Image: keeps its state, draws nothing (engine API used by src/; not the engine's code).
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		[SerializeField]
		float m_FillAmount = 1f;

		public Sprite sprite;

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}
}
