// Test base: each test starts on a fresh engine stand-in (objects, clock, PlayerPrefs, a new
// persistentDataPath) and with the game's registries that a second boot would refill emptied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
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
			HealthDefinitionManager.Definitions.Clear();
			WeaponDefinitionManager.Definitions.Clear();
			BulletDefinitionManager.Definitions.Clear();
			// The saved data a boot keeps when there is no save file to load.
			typeof(PersistentData).GetField("data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Hashtable());
			// The message boxes' queue, which a dialog the last test left open would hold.
			typeof(FENVEVEX.IMessageBox).GetField("currentWindow", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
			typeof(FENVEVEX.IMessageBox).GetField("totalWindows", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
		}

		public virtual void Dispose()
		{
		}

		// Launches the game from its first scene, as the example does, and runs the first frame.
		// StaticConstruct's static constructor runs once a process, so later boots run it again by hand.
		// wireScene adds the test's own inspector wiring to the first scene's objects.
		protected static void Boot(Action wireScene = null)
		{
			Host.RegisterPrefabs();
			Player.RegisterScene(Host.FirstScene, () =>
			{
				if (s_staticConstructRan)
				{
					// Reflection's TypeInitializer.Invoke does not run an initialized type's constructor again, so it is called through IL.
					DynamicMethod rerun = new DynamicMethod("RerunStaticConstruct", null, System.Type.EmptyTypes, typeof(StaticConstruct).Module, true);
					ILGenerator il = rerun.GetILGenerator();
					il.Emit(OpCodes.Call, typeof(StaticConstruct).TypeInitializer);
					il.Emit(OpCodes.Ret);
					rerun.Invoke(null, null);
				}
				s_staticConstructRan = true;
				Host.BuildFirstScene();
				wireScene?.Invoke();
			});
			SceneManager.LoadSceneAsync(Host.FirstScene);
			Player.Frame();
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
