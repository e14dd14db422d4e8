/*
 * Fills this object with buttons for featured games and sets gameID on each new button before its
 * Start runs, so its first events already use that game. Reload destroys the buttons and builds
 * the set again from the current unlock state.
 */
using UnityEngine;

using System.Collections.Generic;
using UnityEngine.Events;

namespace SynoRo
{
    public class DiscoveryFeatured : MonoBehaviour
    {
        public GameObject buttonPrefab;
        private List<DiscoveryButton> buttonList;
        public UnityEvent NoFeaturedGames = new UnityEvent();

        void Start()
        {
            CreateChildren();
        }

        /// <summary>
        /// Does nothing before the first CreateChildren has run. Destroy takes effect at the end of
        /// the frame, so the old buttons are still children while the new ones are added.
        /// </summary>
        public void Reload()
        {
            if(buttonList != null)
            {
                foreach(DiscoveryButton but in buttonList)
                {
                    Destroy(but.gameObject);
                }
                CreateChildren();
            }
        }



        /// <summary>
        /// Creates one button per featured game that is in the catalogue, still locked and not hidden.
        /// NoFeaturedGames fires if none qualify.
        /// </summary>
        void CreateChildren()
        {
            string[] games = InfluencersDB.Featured;
            int featuredCount = 0;
            buttonList = new List<DiscoveryButton>();
            foreach (string item in games)
            {
                // HasItem is checked first because GetItemById throws for unknown IDs.
                if (!PersistentData.IsGameUnlocked(item) && DiscoveryScreen.DB.HasItem(item))
                {
                    if (!DiscoveryScreen.DB.GetItemById(item).isHidden)
                    {
                        GameObject aux = Instantiate(buttonPrefab);
                        DiscoveryButton comp = aux.GetComponent<DiscoveryButton>();
                        comp.gameID = item;
                        // The prefab is parented keeping its world position, then its local scale
                        // is reset to one.
                        aux.transform.SetParent(this.transform, true);
                        aux.transform.localScale = Vector3.one;
                        featuredCount++;
                        buttonList.Add(comp);
                    }
                }
            }

            if( featuredCount == 0 )
            {
                NoFeaturedGames.Invoke();
            }
        }

    }
}
