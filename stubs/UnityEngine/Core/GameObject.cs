// Stand-in for the Unity engine's GameObject (engine API used by src/; not the engine's code).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		// The scene the object lives in; null for a prefab or other asset, which gets no messages.
		internal SceneData m_Scene;
		internal bool m_Dying;
		private string m_Tag = "Untagged";
		private int m_Layer;

		public GameObject() : this("New Game Object", Type.EmptyTypes)
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_Scene = Player.s_PrefabBuildDepth > 0 ? null : SceneManager.SceneForNewObjects;
			bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
			Transform t = rect ? new RectTransform() : new Transform();
			AttachComponent(t);
			m_Transform = t;
			Player.Refresh(this);
			foreach (Type type in components)
			{
				if (type != typeof(Transform) && type != typeof(RectTransform))
				{
					AddComponent(type);
				}
			}
		}

		// A bare object for Instantiate: no transform, no scene yet, no messages.
		internal GameObject(bool bare)
		{
		}

		internal void AttachComponent(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			if (m_Scene != null)
			{
				Player.s_Components.Add(c);
			}
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public int layer
		{
			get { return m_Layer; }
			// Any value is stored here, while Unity accepts only layers 0 to 31 and logs an error
			// for any other.
			set { m_Layer = value; }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is stored here, while Unity throws for a tag that is not defined in the
			// tag settings.
			set { m_Tag = value; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = m_Transform.m_Parent;
				return m_ActiveSelf && (parent == null || parent.m_GameObject.activeInHierarchy);
			}
		}

		// Active in a scene, so that its components get messages.
		internal bool IsLive
		{
			get { return m_Scene != null && !m_Destroyed && !m_Dying && activeInHierarchy; }
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
			{
				return;
			}
			m_ActiveSelf = value;
			Player.Refresh(this);
		}

		public bool CompareTag(string tag)
		{
			// A tag that is not defined in the tag settings simply compares unequal here, with no
			// error, unlike Unity, which reports an error.
			return m_Tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type componentType)
		{
			if (componentType == typeof(RectTransform))
			{
				return ToRectTransform();
			}
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				AddRequired(require.m_Type);
			}
			// An abstract type makes Activator.CreateInstance throw here, while Unity logs an
			// error and returns null.
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Cloner.FillSerializedDefaults(c);
			AttachComponent(c);
			Player.RefreshComponent(c);
			return c;
		}

		// UI objects carry a RectTransform in place of the Transform.
		private RectTransform ToRectTransform()
		{
			Transform old = m_Transform;
			if (old is RectTransform)
			{
				return (RectTransform)old;
			}
			RectTransform t = new RectTransform();
			t.m_GameObject = this;
			t.m_LocalPosition = old.m_LocalPosition;
			t.m_LocalRotation = old.m_LocalRotation;
			t.m_LocalScale = old.m_LocalScale;
			t.m_Parent = old.m_Parent;
			if (t.m_Parent != null)
			{
				t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(old)] = t;
			}
			foreach (Transform child in old.m_Children)
			{
				child.m_Parent = t;
				t.m_Children.Add(child);
			}
			m_Components[m_Components.IndexOf(old)] = t;
			if (m_Scene != null)
			{
				Player.s_Components.Add(t);
			}
			m_Transform = t;
			old.MarkDestroyed();
			return t;
		}

		private void AddRequired(Type type)
		{
			if (!type.IsAbstract && GetComponent(type) == null)
			{
				AddComponent(type);
			}
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
			{
				if (c is T)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			foreach (Component c in m_Components)
			{
				if (c is T)
				{
					result.Add((T)(object)c);
				}
			}
			return result.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, true, found);
			return found.Count > 0 ? (T)(object)found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, false, found);
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++)
			{
				result[i] = (T)(object)found[i];
			}
			return result;
		}

		internal Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, false, found);
			return found.ToArray();
		}

		internal void CollectInChildren(Type type, bool includeInactive, bool firstOnly, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c))
				{
					found.Add(c);
					if (firstOnly)
					{
						return;
					}
				}
			}
			foreach (Transform child in m_Transform.m_Children)
			{
				child.m_GameObject.CollectInChildren(type, includeInactive, firstOnly, found);
				if (firstOnly && found.Count > 0)
				{
					return;
				}
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (t.m_GameObject.activeInHierarchy)
				{
					T c = t.m_GameObject.GetComponent<T>();
					if (c != null)
					{
						return c;
					}
				}
			}
			return default(T);
		}

		public void SendMessage(string methodName, object value)
		{
			if (!Deliver(methodName, value))
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		// Calls the method on every script of an active object, enabled or not; false if none has it.
		internal bool Deliver(string methodName, object value)
		{
			if (!activeInHierarchy || m_Scene == null)
			{
				return false;
			}
			bool received = false;
			foreach (Component c in m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_Destroyed && Messages.Send(mb, methodName, value))
				{
					received = true;
				}
			}
			return received;
		}

		internal void SetSceneRecursive(SceneData scene)
		{
			if (m_Scene == null && scene != null)
			{
				foreach (Component c in m_Components)
				{
					Player.s_Components.Add(c);
				}
			}
			m_Scene = scene;
			foreach (Transform child in m_Transform.m_Children)
			{
				child.m_GameObject.SetSceneRecursive(scene);
			}
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Player.LiveGameObjects())
			{
				// Only the object's own name is compared, so a path such as "Parent/Child" finds
				// nothing here, unlike Unity, which follows such paths down the hierarchy.
				if (go.activeInHierarchy && go.name == name)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> result = new List<GameObject>();
			foreach (GameObject go in Player.LiveGameObjects())
			{
				if (go.activeInHierarchy && go.m_Tag == tag)
				{
					result.Add(go);
				}
			}
			return result.ToArray();
		}
	}
}
