// Stand-in for the Unity engine's TextAsset: a text or data file shipped with the game (engine API used by src/; not the engine's code).
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		internal TextAsset(string assetName, byte[] data)
		{
			name = assetName;
			m_bytes = data;
		}

		public byte[] bytes
		{
			get { return m_bytes; }
		}

		public string text
		{
			get
			{
				int bom = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_bytes, bom, m_bytes.Length - bom);
			}
		}
	}
}
