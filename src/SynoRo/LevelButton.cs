/*
 * Sets a map level button's ButtonStates state from saved progress on Start, and launches that
 * level on press, using the auto-select-items start when that user setting is on.
 */
using UnityEngine;
using UnityEngine.UI;
using FENVEVEX;

namespace SynoRo
{
	[RequireComponent(typeof(ButtonStates))]
	public class LevelButton : MonoBehaviour 
	{
		public int buttonLevel;

		private ButtonStates bStates;

		void Start()
		{ 
			int currentLevel = PersistentData.CurrentLevel;
		
			bStates = GetComponent<ButtonStates>();
			
			string bState = string.Empty;

            // The premium check comes first, so a non-premium user sees every level past
            // LAST_FREEMIUM_LEVEL as Locked even if it was already reached. For example, with
            // current level 5, button 3 is Unlocked, 5 is CurrentLevel and 7 is Locked; level 30
            // is also Unlocked once the current game is completed.
            if (!PersistentData.IsPremium && buttonLevel > SynoRoRoot.LAST_FREEMIUM_LEVEL)
            {
                bState = "Locked";
            }
            else if (currentLevel > buttonLevel || (buttonLevel == 30 && PersistentData.CurrentGameCompleted))
			{
				bState = "Unlocked";
			}
			else if(currentLevel == buttonLevel)
			{
				bState = "CurrentLevel";
			}
			else
			{
				bState = "Locked";
			}
			
			bStates.State = bState;
		}
		
		public void StartLevel()
		{
			if(UserSettings.m_autoSelectItems)
			{
				SynoRoRoot.Loader.StartLevelWithAutoSelectItems(buttonLevel);
			}
			else
			{
				SynoRoRoot.Loader.StartLevel(buttonLevel);
			}
		}
	}
}
