using UnityEngine;

namespace SynoRo
{
	/// <summary>
	/// A layer of the scene that its objects are parented to. It hands out runs of sorting orders
	/// to the renderers below it, so each new object draws above the ones placed before it.
	/// </summary>
	public class VisualLayer : MonoBehaviour
	{
		[Tooltip("First sorting order handed out to the renderers of this layer.")]
		[SerializeField]
		private int m_orderInLayerBegin = 0;

		[Tooltip("Last sorting order handed out; after it the orders start again from the first.")]
		[SerializeField]
		private int m_orderInLayerEnd = 32767;

		/// <summary>
		/// Orders handed out since the first one or the last wrap.
		/// </summary>
		private int m_orderInLayerUsed = 0;

		public int GetOrderInLayerStart(int rendererCount)
		{
			// When the remaining room is too small, allocation wraps to the start, so very old and
			// new objects can share orders.
			if (m_orderInLayerBegin + m_orderInLayerUsed + rendererCount > m_orderInLayerEnd)
			{
				m_orderInLayerUsed = 0;
			}

			int startOrder = m_orderInLayerBegin + m_orderInLayerUsed;

			m_orderInLayerUsed += rendererCount;

			return startOrder;
		}
	}
}
