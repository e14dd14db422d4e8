// The engine's part of the start, done by hand because scenes and prefabs are not in the repository:
// the Globals and Locals prefabs that StaticConstruct loads from Resources, and the first scene's
// objects with the inspector wiring that the code relies on. No game logic lives here.
using System.Collections.Generic;
using System.Reflection;
using FENVEVEX;
using SynoRo;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace SynoRo.Example
{
	public static class Host
	{
		public const string FirstScene = "Splash";

		// Registers the prefabs and the first scene, then loads it as the engine does at launch.
		public static void Launch()
		{
			RegisterPrefabs();
			Player.RegisterScene(FirstScene, BuildFirstScene);
			SceneManager.LoadSceneAsync(FirstScene);
		}

		public static void RegisterPrefabs()
		{
			GameObject globals = Player.BuildPrefab(() =>
			{
				GameObject go = new GameObject("Globals");
				go.AddComponent<SynoRoRoot>();
				AppSettings appSettings = go.AddComponent<AppSettings>();
				AudioMixer mixer = new AudioMixer("MainMixer", new[] { "Master/Gameplay", "Master/Music" }, new[] { "Gameplay", "Pause" });
				appSettings.m_audioGameplayGroup = mixer.FindMatchingGroups("Gameplay")[0];
				appSettings.m_audioMusicGroup = mixer.FindMatchingGroups("Music")[0];
				appSettings.m_audioGameplaySnapshot = mixer.FindSnapshot("Gameplay");
				appSettings.m_audioPausedSnapshot = mixer.FindSnapshot("Pause");
				appSettings.m_forcedPlayClipTags = new List<string>();
				go.AddComponent<LevelSettings>();
				go.AddComponent<PlayclipsSdkWrapper>();
				go.AddComponent<ScreenOrientationManager>();
				go.AddComponent<PlayClipsManager>();
				return go;
			});
			Player.RegisterResource("Globals", globals);

			GameObject locals = Player.BuildPrefab(() =>
			{
				GameObject go = new GameObject("Locals");
				DefaultLevelSettings defaults = go.AddComponent<DefaultLevelSettings>();
				defaults.m_settings = new[] { new LevelSettingsData { m_liteWorld = 1 } };
				defaults.m_settingsInUse = 0;
				return go;
			});
			Player.RegisterResource("Locals", locals);
		}

		// The first scene: the UI event bridge, the UI actions and the discovery screen.
		public static void BuildFirstScene()
		{
			UIActions actions = new GameObject("UIActions").AddComponent<UIActions>();
			new GameObject("DiscoveryScreen").AddComponent<DiscoveryScreen>();
			UIEvents events = new GameObject("UIEvents").AddComponent<UIEvents>();
			UIEvents.StartScreenEvents startScreen = SerializedField<UIEvents.StartScreenEvents>(events, "startScreenEvents");
			// The splash screen moves on to the catalogue once a load: the first DiscoveryStart of this load sets it up, later ones do nothing.
			bool setUp = false;
			startScreen.DiscoveryStartEv.AddListener(() => { if (!setUp) { setUp = true; actions.DiscoverySetUp(); } });
		}

		// A private [SerializeField] as the inspector sets it.
		public static T SerializedField<T>(Object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}
	}
}
