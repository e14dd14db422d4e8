/*
 * Serializable data for level rules: each Rule gives a zone type and length, candidate module ids,
 * tag conditions, where enemy triggers start and end along with their item drop settings, boss
 * trigger offsets and difficulties. LevelRulesSettings holds the rules as one asset list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SynoRo
{
	
	[System.Serializable]
	public class Exclude
	{
		public List<ModuleDifficulty>	diff;
		public List<string>				tags;
	}
	
	[System.Serializable]
	public class ActionTriggerSettings
	{
		/// <summary>
		/// Horizontal offset of this trigger point.
		/// </summary>
		public float	despX;
		public DroppableItemsSettings	droppableSettings;
	}
	
	[System.Serializable]
	public class EnemiesTriggerSettings
	{
		public ActionTriggerSettings	startEnemiesTriggerSettings;
		public ActionTriggerSettings	endEnemiesTriggerSettings;
	}
	
	[System.Serializable]
	public class BossTriggerSettings
	{
		public float triggerBossDespX;
		public float triggerBossCameraDespX;
	}

	[System.Serializable]
	public class ConditionsSettings
	{
		public Exclude	exclude;
		/// <summary>
		/// The tag lists start empty rather than null, so code can read them without a null check.
		/// </summary>
		public List<string>	orTags = new List<string>();
		public List<string>	andTags = new List<string>();
	}

	[System.Serializable]
	public class Rule
	{
		public float	Length;
		public string[]  ids;
		public ZoneType zoneType;

		public ConditionsSettings	conditions;
		
		public EnemiesTriggerSettings	enemiesTriggerSettings;
		public BossTriggerSettings		bossTriggerSettings;
		[Tooltip("The enemies difficulty")]
		public ModuleDifficulty enemiesDifficulty = ModuleDifficulty.None;

		public bool	railEnemy = false;
		
		public ModuleDifficulty modDiff = ModuleDifficulty.None;

		/// <summary>
		/// Builds a one-line text summary of the rule, joining the module ids with trailing spaces.
		/// </summary>
		public string Info()
		{
			string modIdsStr = string.Empty;
			string tagsStr = string.Empty;

			// ids must be non-null here, because foreach over a null array throws.
			foreach( string id in ids )
			{
				modIdsStr += id + " ";
			}
			
			return "ZoneType: " + zoneType + ", Length: " + Length + ", ModDiff: " + modDiff + ", ids: " + modIdsStr + ", tags: " + tagsStr + ", Enemies Diff: " + enemiesDifficulty;
		}
		
		/// <summary>
		/// Read-only access to enemiesDifficulty.
		/// </summary>
		public ModuleDifficulty EnemiesDifficulty {
			get {
				return enemiesDifficulty;
			}
		}
	}

	public class LevelRulesSettings : ScriptableObject
	{
		public List<Rule>	rules = new List<Rule>();
	}
}
