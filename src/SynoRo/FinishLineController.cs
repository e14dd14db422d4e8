/*
 * At Awake, registers this object as the GameController's end-of-level marker. Once crossed, its
 * collider is disabled so it stops reporting contacts.
 */
using UnityEngine;

namespace SynoRo
{
public class FinishLineController : MonoBehaviour 
{
	private Collider2D m_collider;

	public FinishLineController ()
	{
	}

	public void Awake()
	{
		m_collider = GetComponent<Collider2D>();
		GameController.Instance.EndOfLevelMarker = this.gameObject;
	}

	public void NotifyHasBeenCrossed()
	{
		m_collider.enabled = false;
	}
}

}
