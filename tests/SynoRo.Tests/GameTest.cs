// Test base: each test starts on a fresh engine stand-in (objects, clock, PlayerPrefs, a new
// persistentDataPath) and with the game's registries that a second boot would refill emptied.
using System;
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
			Player.Reset();
			HealthDefinitionManager.Definitions.Clear();
			WeaponDefinitionManager.Definitions.Clear();
			BulletDefinitionManager.Definitions.Clear();
		}

		public virtual void Dispose()
		{
		}

		// Launches the game from its first scene, as the example does, and runs the first frame.
		// StaticConstruct's static constructor runs once a process, so later boots run it again by hand.
		protected static void Boot()
		{
			Host.RegisterPrefabs();
			Player.RegisterScene(Host.FirstScene, () =>
			{
				if (s_staticConstructRan)
				{
					RunTypeInitializer(typeof(StaticConstruct));
				}
				s_staticConstructRan = true;
				Host.BuildFirstScene();
			});
			SceneManager.LoadSceneAsync(Host.FirstScene);
			Player.Frame();
		}

		// Runs a static constructor's code again (invoking TypeInitializer does nothing once the type is initialized).
		protected static void RunTypeInitializer(System.Type type)
		{
			DynamicMethod rerun = new DynamicMethod("Rerun", null, System.Type.EmptyTypes, typeof(GameTest).Module, true);
			ILGenerator il = rerun.GetILGenerator();
			il.Emit(OpCodes.Ldc_I8, (long)type.TypeInitializer.MethodHandle.GetFunctionPointer());
			il.Emit(OpCodes.Conv_I);
			il.EmitCalli(OpCodes.Calli, CallingConventions.Standard, typeof(void), System.Type.EmptyTypes, null);
			il.Emit(OpCodes.Ret);
			((Action)rerun.CreateDelegate(typeof(Action)))();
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
