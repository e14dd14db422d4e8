// Test base: each test starts on a fresh engine stand-in (objects, clock, PlayerPrefs, a new
// persistentDataPath) and with the game's statics as a new process has them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using SynoRo;
using SynoRo.Example;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SynoRo.Tests
{
	public abstract class GameTest : IDisposable
	{
		static bool s_staticConstructRan;

		protected GameTest()
		{
			// A reset destroys without messages, so the last boot's UIEvents gets its OnDestroy here, which unbinds the static event hubs.
			GameObject uiEvents = GameObject.Find("UIEvents");
			if (uiEvents != null)
			{
				typeof(UIEvents).GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(uiEvents.GetComponent<UIEvents>(), null);
			}
			Player.Reset();
			PersistentDataTests.NewProcess();
			foreach (string name in new[] { "sharedContent", "uniqueContent", "LoadedAssetID", "LoadedAsset", "dbVersion", "dbRevision", "dbCrc", "DBReady" })
			{
				SetStatic(typeof(DB), name, null);
			}
			SetStatic(typeof(FENVEVEX.IMessageBox), "currentWindow", 0);
			SetStatic(typeof(FENVEVEX.IMessageBox), "totalWindows", 0);
		}

		protected static void SetStatic(System.Type type, string name, object value)
		{
			type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
		}

		public virtual void Dispose()
		{
		}

		// Launches the game from its first scene, as the example does, and runs the first frame;
		// globals sets what a test's Globals prefab holds beyond the example's.
		// wireScene adds the test's own inspector wiring to the first scene's objects.
		protected static void Boot(Action wireScene = null, Action<GameObject> globals = null)
		{
			Host.RegisterPrefabs();
			globals?.Invoke((GameObject)Resources.Load("Globals", typeof(GameObject)));
			Player.RegisterScene(Host.FirstScene, () =>
			{
				RunStaticConstruct();
				Host.BuildFirstScene();
				wireScene?.Invoke();
			});
			SceneManager.LoadSceneAsync(Host.FirstScene);
			Player.Frame();
		}

		// StaticConstruct's static constructor runs once a process, so later starts run its code again by hand,
		// in the build of the first scene they load.
		protected static unsafe void RunStaticConstruct()
		{
			if (s_staticConstructRan)
			{
				((delegate*<void>)typeof(StaticConstruct).TypeInitializer.MethodHandle.GetFunctionPointer())();
			}
			s_staticConstructRan = true;
		}

		protected static List<string> Errors()
		{
			List<string> errors = new List<string>();
			foreach (Player.LogEntry entry in Player.Logs)
			{
				if (entry.type == LogType.Exception || entry.type == LogType.Error)
				{
					errors.Add(entry.message);
				}
			}
			return errors;
		}
	}
}
