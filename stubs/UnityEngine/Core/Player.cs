// Host API of the engine stand-in: the player loop (frames, fixed steps, messages, coroutines, destroys) and the setup
// that the engine's host does; used by the example and the tests, not engine API.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static partial class Player
	{
		public readonly struct LogEntry
		{
			public readonly LogType type;
			public readonly string message;

			public LogEntry(LogType type, string message)
			{
				this.type = type;
				this.message = message;
			}

			public override string ToString()
			{
				return type + ": " + message;
			}
		}

		// Raised at the end of Reset(); parts of the stand-in with static state reset themselves here.
		internal static event Action OnReset;

		// Components of objects in scenes, in creation order (destroyed ones are dropped each frame).
		internal static readonly List<Component> s_Components = new List<Component>();
		internal static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
		internal static readonly List<Object> s_PendingDestroys = new List<Object>();
		// While a scene is built, messages wait until the build ends (as the inspector's wiring comes first).
		internal static int s_DeferDepth;
		internal static readonly List<GameObject> s_Deferred = new List<GameObject>();
		// While a prefab is built, new objects stay out of every scene.
		internal static int s_PrefabBuildDepth;

		public static IReadOnlyList<LogEntry> Logs
		{
			get { return Debug.s_Entries; }
		}

		public static void Frame()
		{
			Time.s_FrameCount++;
			Time.s_UnscaledTime += Time.FrameDelta;
			Time.s_DeltaTime = Time.FrameDelta * Time.s_TimeScale;
			Time.s_Time += Time.s_DeltaTime;
			s_Components.RemoveAll(c => c.m_Destroyed);

			SceneManager.ProcessLoads();
			RunStarts();
			while (Time.s_FixedDeltaTime > 0.0 && Time.s_FixedTime + Time.s_FixedDeltaTime <= Time.s_Time + 1e-9)
			{
				Time.s_FixedTime += Time.s_FixedDeltaTime;
				Time.s_InFixedStep = true;
				foreach (Component c in s_Components.ToArray())
				{
					if (IsRunning(c))
					{
						Messages.Call((MonoBehaviour)c, Messages.For(c.GetType()).FixedUpdate);
					}
				}
				foreach (Component c in s_Components.ToArray())
				{
					if (c.m_Enabled && !c.m_Destroyed)
					{
						c.InternalFixedUpdate();
					}
				}
				Time.s_InFixedStep = false;
				RunStarts();
			}

			foreach (Component c in s_Components.ToArray())
			{
				if (IsRunning(c))
				{
					Messages.Call((MonoBehaviour)c, Messages.For(c.GetType()).Update);
				}
			}
			Coroutines.Resume(Coroutines.Wait.NextFrame);
			foreach (Component c in s_Components.ToArray())
			{
				if (c.m_Enabled && !c.m_Destroyed)
				{
					c.InternalUpdate();
				}
			}
			foreach (Component c in s_Components.ToArray())
			{
				if (IsRunning(c))
				{
					Messages.Call((MonoBehaviour)c, Messages.For(c.GetType()).LateUpdate);
				}
			}
			Coroutines.Resume(Coroutines.Wait.EndOfFrame);
			ProcessDestroys();
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
			{
				Frame();
			}
		}

		// Runs frames until cond holds (checked before each frame); false if it still does not after maxFrames.
		public static bool RunUntil(Func<bool> cond, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (cond())
				{
					return true;
				}
				Frame();
			}
			return cond();
		}

		// Forgets everything at once, without messages: objects, scenes, layer names, clock, logs.
		public static void Reset()
		{
			foreach (Object o in new List<Object>(Object.s_Objects))
			{
				o.MarkDestroyed();
			}
			s_Components.Clear();
			s_StartQueue.Clear();
			s_PendingDestroys.Clear();
			s_Deferred.Clear();
			s_DeferDepth = 0;
			s_PrefabBuildDepth = 0;
			Coroutines.s_Running.Clear();
			SceneManager.ResetScenes();
			LayerMask.ResetNames();
			Time.ResetClock();
			Debug.s_Entries.Clear();
			OnReset?.Invoke();
		}

		// The scene SceneManager loads by that name: build makes its objects, as the scene file would hold them.
		public static void RegisterScene(string name, Action build)
		{
			SceneManager.s_Builders[name] = build;
		}

		// Builds a prefab: objects made during build stay out of every scene and get no messages; Instantiate copies it.
		public static GameObject BuildPrefab(Func<GameObject> build)
		{
			s_PrefabBuildDepth++;
			try
			{
				return build();
			}
			finally
			{
				s_PrefabBuildDepth--;
			}
		}

		// The name of a layer, as the project's tag and layer settings give it.
		public static void SetLayerName(int layer, string name)
		{
			LayerMask.s_Names[layer] = name;
		}

		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in EnabledBehaviours())
			{
				Messages.Call(mb, Messages.For(mb.GetType()).OnApplicationPause, paused);
			}
		}

		public static void Quit()
		{
			foreach (MonoBehaviour mb in EnabledBehaviours())
			{
				Messages.Call(mb, Messages.For(mb.GetType()).OnApplicationQuit);
			}
		}

		private static List<MonoBehaviour> EnabledBehaviours()
		{
			List<MonoBehaviour> result = new List<MonoBehaviour>();
			foreach (Component c in s_Components)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.m_Enabled && !mb.m_Destroyed)
				{
					result.Add(mb);
				}
			}
			return result;
		}

		private static bool IsRunning(Component c)
		{
			return c.m_Enabled && c.m_Started && !c.m_Destroyed && c is MonoBehaviour;
		}

		private static void RunStarts()
		{
			while (s_StartQueue.Count > 0)
			{
				MonoBehaviour[] queue = s_StartQueue.ToArray();
				s_StartQueue.Clear();
				foreach (MonoBehaviour mb in queue)
				{
					if (mb.m_Enabled && !mb.m_Started && !mb.m_Destroyed)
					{
						mb.m_Started = true;
						Messages.Call(mb, Messages.For(mb.GetType()).Start);
					}
				}
			}
		}

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			foreach (Object o in new List<Object>(Object.s_Objects))
			{
				GameObject go = o as GameObject;
				if (go != null && go.m_Scene != null && !go.m_Destroyed)
				{
					yield return go;
				}
			}
		}

		// Brings the messages of an object and its children up to date with their active and enabled state.
		internal static void Refresh(GameObject go)
		{
			if (s_DeferDepth > 0)
			{
				s_Deferred.Add(go);
				return;
			}
			foreach (Component c in go.m_Components.ToArray())
			{
				RefreshNow(c);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				Refresh(child.m_GameObject);
			}
		}

		internal static void RefreshComponent(Component c)
		{
			if (s_DeferDepth > 0)
			{
				s_Deferred.Add(c.m_GameObject);
				return;
			}
			RefreshNow(c);
		}

		private static void RefreshNow(Component c)
		{
			GameObject go = c.m_GameObject;
			if (c.m_Destroyed)
			{
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			bool live = go.IsLive && !c.m_Dying;
			if (live && !c.m_Awake)
			{
				c.m_Awake = true;
				if (mb != null)
				{
					Messages.Call(mb, Messages.For(mb.GetType()).Awake);
					// Scripts get OnApplicationPause(false) while they initialize, just after Awake.
					if (!c.m_Destroyed)
					{
						Messages.Call(mb, Messages.For(mb.GetType()).OnApplicationPause, false);
					}
				}
				live = go.IsLive && !c.m_Dying && !c.m_Destroyed;
			}
			bool on = live && c.EnabledSelf;
			if (on && !c.m_Enabled)
			{
				c.m_Enabled = true;
				if (mb != null)
				{
					if (!mb.m_Started)
					{
						s_StartQueue.Add(mb);
					}
					Messages.Call(mb, Messages.For(mb.GetType()).OnEnable);
				}
			}
			else if (!on && c.m_Enabled)
			{
				c.m_Enabled = false;
				if (mb != null)
				{
					Messages.Call(mb, Messages.For(mb.GetType()).OnDisable);
				}
			}
			if (!live && mb != null)
			{
				Coroutines.StopAll(mb);
			}
		}

		// Runs a scene build: messages of what it makes wait until it ends, then go out in creation order.
		internal static void BuildDeferred(Action build)
		{
			s_DeferDepth++;
			try
			{
				build();
			}
			finally
			{
				s_DeferDepth--;
			}
			if (s_DeferDepth == 0)
			{
				GameObject[] deferred = s_Deferred.ToArray();
				s_Deferred.Clear();
				foreach (GameObject go in deferred)
				{
					if (!go.m_Destroyed)
					{
						Refresh(go);
					}
				}
			}
		}

		private static void ProcessDestroys()
		{
			for (int round = 0; round < 100 && s_PendingDestroys.Count > 0; round++)
			{
				Object[] pending = s_PendingDestroys.ToArray();
				s_PendingDestroys.Clear();
				foreach (Object o in pending)
				{
					DestroyNow(o);
				}
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (o.m_Destroyed)
			{
				return;
			}
			GameObject go = o as GameObject;
			Component component = o as Component;
			if (go != null)
			{
				DestroyGameObject(go);
			}
			else if (component != null)
			{
				if (component is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				if (component.m_Dying)
				{
					return;
				}
				component.m_Dying = true;
				RefreshNow(component);
				MonoBehaviour mb = component as MonoBehaviour;
				if (mb != null && mb.m_Awake)
				{
					Messages.Call(mb, Messages.For(mb.GetType()).OnDestroy);
				}
				component.m_GameObject.m_Components.Remove(component);
				component.MarkDestroyed();
			}
			else
			{
				o.MarkDestroyed();
			}
		}

		private static void DestroyGameObject(GameObject go)
		{
			if (go.m_Dying)
			{
				return;
			}
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree)
			{
				g.m_Dying = true;
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					RefreshNow(c);
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_Awake && !mb.m_Destroyed)
					{
						Messages.Call(mb, Messages.For(mb.GetType()).OnDestroy);
					}
				}
			}
			Transform parent = go.m_Transform.m_Parent;
			if (parent != null)
			{
				parent.m_Children.Remove(go.m_Transform);
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components)
				{
					c.MarkDestroyed();
				}
				g.MarkDestroyed();
			}
		}

		private static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.m_Transform.m_Children)
			{
				CollectTree(child.m_GameObject, tree);
			}
		}
	}
}
