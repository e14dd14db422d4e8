/*
 * Builds one HealthDefinition per entry of the Health list under Definitions in Config and
 * registers each by its ID. After StaticInit has run, other code can look up a health value by
 * name.
 */
using FENVEVEX;
using System.Collections.Generic;
using UnityEngine;

namespace SynoRo
{
    /// <summary>
    /// The purpose of the health definition is to determine the specific attributes for each different 
    /// entity health.
    /// </summary>
    public class HealthDefinition : ScriptableObject
    {
        public float Health { get { return m_health; } }

        /// <summary>
        /// The entity's life.
        /// </summary>
        public float m_health = 1;

        public HealthDefinition()
        {
        }

        /// <summary>
        /// Reads ID into the asset name, which is also the dictionary key, and Health into
        /// m_health, replacing the default of 1.
        /// </summary>
        public void InitializeFromJSon(JSonObject json)
        {
            name = json.GetString("ID");
            m_health = json.GetFloat("Health");
        }
    }


    public static class HealthDefinitionManager
    {
        static HealthDefinitionManager()
        {
            // Creates the dictionary before any static member is used, so StaticInit and
            // FindDefinition always find it.
            Definitions = new Dictionary<string, HealthDefinition>();
        }

        public static Dictionary<string, HealthDefinition> Definitions { get; private set; }

        public static void StaticInit()
        {
            JSonArray definitionsJson = new JSonArray(Config.GetObject("Definitions", "Health") as System.Collections.ArrayList);
            for (int i = 0; i < definitionsJson.Count(); ++i)
            {
                HealthDefinition definition = ScriptableObject.CreateInstance<HealthDefinition>();
                definition.InitializeFromJSon(definitionsJson.GetJSO(i));
                // Add throws on a second definition with the same ID, so IDs in the config must be
                // unique.
                Definitions.Add(definition.name, definition);
            }
        }

        public static HealthDefinition FindDefinition(string definitionName)
        {
            // The indexer throws for a name that was never registered, including any lookup made
            // before StaticInit.
            return Definitions[definitionName];
        }
    }
}
