// Stand-in for the Unity engine's UI Text: keeps its string, draws nothing (engine API used by src/; not the engine's code).
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		[SerializeField]
		string m_Text = "";

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}
}
