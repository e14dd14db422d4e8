/*
 * Base for constraints that register with an enclosing PPObject while enabled and unregister when
 * disabled; subclasses implement _Solve.
 */
using UnityEngine;

namespace FENVEVEX.ParticlePhysics {
	public abstract class PPConstraint : MonoBehaviour 
	{
		private PPObject m_owningObject;

		public abstract void _Solve();

		public virtual void Awake ()
		{
			// Unity runs Awake before OnEnable, so the owner is found before registration.
			m_owningObject = GetComponentInParent<PPObject> ();
		}

		public void OnEnable()
		{
			if( m_owningObject != null )
			{
				m_owningObject._AddConstraint (this);
			}
		}

		public void OnDisable()
		{
			if( m_owningObject != null )
			{
				m_owningObject._RemoveConstraint (this);
			}
		}
	}

}
