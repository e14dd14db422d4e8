// Stand-in for the Unity engine's UnityEngine.SceneManagement; scenes are built by the host (engine API used by src/; not the engine's code).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	internal sealed class SceneData
	{
		internal readonly string m_Name;
		internal bool m_IsLoaded = true;

		internal SceneData(string name)
		{
			m_Name = name;
		}
	}

	public struct Scene
	{
		internal SceneData m_Data;

		internal Scene(SceneData data)
		{
			m_Data = data;
		}

		public string name
		{
			get { return m_Data == null ? null : m_Data.m_Name; }
		}

		public bool isLoaded
		{
			get { return m_Data != null && m_Data.m_IsLoaded; }
		}
	}

	public static class SceneManager
	{
		private sealed class PendingLoad
		{
			internal string m_Name;
			internal LoadSceneMode m_Mode;
			internal AsyncOperation m_Operation;
		}

		internal static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
		private static readonly List<SceneData> s_Loaded = new List<SceneData>();
		private static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
		private static SceneData s_Building;
		internal static SceneData ActiveSceneData;
		internal static SceneData DontDestroyOnLoadScene;

		static SceneManager()
		{
			ResetScenes();
		}

		// The scene a new object belongs to: the one being built, else the active one.
		internal static SceneData SceneForNewObjects
		{
			get { return s_Building ?? ActiveSceneData; }
		}

		internal static void ResetScenes()
		{
			s_Builders.Clear();
			s_Loaded.Clear();
			s_Pending.Clear();
			s_Building = null;
			ActiveSceneData = new SceneData("");
			s_Loaded.Add(ActiveSceneData);
			DontDestroyOnLoadScene = new SceneData("DontDestroyOnLoad");
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			// Any name is queued here, and a name with no builder loads as an empty scene, whereas
			// Unity logs an error and returns null for a scene that is not in the build.
			PendingLoad load = new PendingLoad { m_Name = sceneName, m_Mode = mode, m_Operation = new AsyncOperation() };
			s_Pending.Add(load);
			return load.m_Operation;
		}

		[Obsolete("Use SceneManager.UnloadSceneAsync.")]
		public static bool UnloadScene(string sceneName)
		{
			// Unity will not unload the last loaded scene, but this stub unloads it too.
			SceneData scene = Loaded(sceneName);
			if (scene == null)
			{
				return false;
			}
			Unload(scene);
			return true;
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded)
			{
				return false;
			}
			ActiveSceneData = scene.m_Data;
			return true;
		}

		public static Scene GetSceneByName(string name)
		{
			return new Scene(Loaded(name));
		}

		public static Scene GetActiveScene()
		{
			return new Scene(ActiveSceneData);
		}

		private static SceneData Loaded(string name)
		{
			foreach (SceneData scene in s_Loaded)
			{
				if (scene.m_Name == name)
				{
					return scene;
				}
			}
			return null;
		}

		// Loads at the start of the next frame, in the order asked.
		internal static void ProcessLoads()
		{
			while (s_Pending.Count > 0)
			{
				PendingLoad load = s_Pending[0];
				s_Pending.RemoveAt(0);
				Load(load.m_Name, load.m_Mode);
				load.m_Operation.m_IsDone = true;
			}
		}

		private static void Load(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneData old in s_Loaded.ToArray())
				{
					Unload(old);
				}
			}
			SceneData scene = new SceneData(name);
			s_Loaded.Add(scene);
			if (mode == LoadSceneMode.Single)
			{
				ActiveSceneData = scene;
			}
			Action build;
			if (s_Builders.TryGetValue(name, out build))
			{
				s_Building = scene;
				try
				{
					Player.BuildDeferred(build);
				}
				finally
				{
					s_Building = null;
				}
			}
		}

		private static void Unload(SceneData scene)
		{
			foreach (GameObject go in new List<GameObject>(Player.LiveGameObjects()))
			{
				if (go.m_Scene == scene && go.m_Transform.m_Parent == null)
				{
					Player.DestroyNow(go);
				}
			}
			scene.m_IsLoaded = false;
			s_Loaded.Remove(scene);
			if (ActiveSceneData == scene && s_Loaded.Count > 0)
			{
				ActiveSceneData = s_Loaded[0];
			}
		}
	}
}
