// Stand-in for the Unity engine's Component and Behaviour (engine API used by src/; not the engine's code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;
		// Lifecycle state kept by the player loop.
		internal bool m_Awake;
		internal bool m_Enabled;
		internal bool m_Started;
		internal bool m_Dying;

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject == null ? null : m_GameObject.m_Transform; }
		}

		internal override string GetName()
		{
			return m_GameObject == null ? base.GetName() : m_GameObject.name;
		}

		internal override void SetName(string value)
		{
			if (m_GameObject == null)
			{
				base.SetName(value);
			}
			else
			{
				m_GameObject.name = value;
			}
		}

		// The component's own enabled flag; Behaviours have one.
		internal virtual bool EnabledSelf
		{
			get { return true; }
		}

		public bool CompareTag(string tag)
		{
			return m_GameObject.CompareTag(tag);
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return m_GameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type t, bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren(t, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return m_GameObject.GetComponentInParent<T>();
		}

		// Called by the player loop on components of active objects (Behaviours only when enabled):
		// after the scripts' FixedUpdate each fixed step, and after the scripts' Update each frame.
		internal virtual void InternalFixedUpdate()
		{
		}

		internal virtual void InternalUpdate()
		{
		}
	}

	public class Behaviour : Component
	{
		internal bool m_EnabledSelf = true;

		public bool enabled
		{
			get { return m_EnabledSelf; }
			set
			{
				if (m_EnabledSelf == value)
				{
					return;
				}
				m_EnabledSelf = value;
				if (m_GameObject != null)
				{
					Player.RefreshComponent(this);
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_Enabled; }
		}

		internal override bool EnabledSelf
		{
			get { return m_EnabledSelf; }
		}
	}
}
