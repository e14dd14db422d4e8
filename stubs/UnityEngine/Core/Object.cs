// Stand-in for the Unity engine's UnityEngine.Object (engine API used by src/; not the engine's code).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		private static int s_NextInstanceID;
		internal static readonly LinkedList<Object> s_Objects = new LinkedList<Object>();

		internal int m_InstanceID;
		internal LinkedListNode<Object> m_Node;
		internal bool m_Destroyed;
		private string m_Name = "";

		public Object()
		{
			Register();
		}

		internal void Register()
		{
			// IDs here count up from 1 in creation order, while Unity gives negative IDs to
			// objects made at runtime.
			m_InstanceID = ++s_NextInstanceID;
			m_Destroyed = false;
			m_Node = s_Objects.AddLast(this);
		}

		internal void MarkDestroyed()
		{
			if (m_Node != null)
			{
				s_Objects.Remove(m_Node);
				m_Node = null;
			}
			m_Destroyed = true;
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return m_Name;
		}

		internal virtual void SetName(string value)
		{
			m_Name = value;
		}

		public HideFlags hideFlags { get; set; }

		// Everything not destroyed: scene objects, prefabs and assets, in creation order.
		internal static IEnumerable<Object> AllLiveObjects()
		{
			return new List<Object>(s_Objects);
		}

		// Objects of that type in scenes (components and objects of inactive objects left out), and other loaded objects.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> result = new List<T>();
			foreach (Object o in s_Objects)
			{
				T found = o as T;
				if (found == null)
				{
					continue;
				}
				GameObject go = o is Component ? ((Component)o).m_GameObject : o as GameObject;
				if (go == null || (go.m_Scene != null && go.activeInHierarchy))
				{
					result.Add(found);
				}
			}
			return result.ToArray();
		}

		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_Destroyed;
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public static bool operator ==(Object x, Object y)
		{
			if (ReferenceEquals(y, null))
			{
				return IsNull(x);
			}
			if (ReferenceEquals(x, null))
			{
				return IsNull(y);
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		public override string ToString()
		{
			if (m_Destroyed)
			{
				return "null";
			}
			return name + " (" + GetType().FullName + ")";
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, null, false, default(Vector3), default(Quaternion));
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			if (!IsNull(obj))
			{
				Player.s_PendingDestroys.Add(obj);
			}
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj))
			{
				Player.DestroyNow(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (target is Component)
			{
				go = ((Component)target).gameObject;
			}
			if (go == null)
			{
				return;
			}
			if (go.m_Transform.m_Parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			if (go.m_Scene != null)
			{
				go.SetSceneRecursive(SceneManager.DontDestroyOnLoadScene);
			}
		}
	}

	/// <summary>
	/// Only four of Unity's flags are defined here, with Unity's values; others such as
	/// HideInHierarchy (1) and HideInInspector (2) are absent.
	/// </summary>
	[Flags]
	public enum HideFlags
	{
		None = 0,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16
	}
}
