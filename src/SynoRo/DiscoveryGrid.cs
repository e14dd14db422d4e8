/*
 * Lays out the catalogue as a grid of buttons in SortedGameList order, plus inactive spare
 * buttons. Filtering reassigns games to buttons from the start of the array and hides the rest,
 * Refresh re-fires the events of active buttons, and Reload rebuilds everything.
 */
using UnityEngine;

using System.Collections.Generic;

namespace SynoRo
{
    public class DiscoveryGrid : MonoBehaviour
    {
        public GameObject buttonPrefab;
        DiscoveryButton[] buttonList;

        void Start()
        {
            CreateChildren();
        }

        /// <summary>
        /// Inactive buttons are skipped, since their game ID is either unset or left over from an
        /// earlier filter.
        /// </summary>
        public void Refresh()
        {
            if (buttonList != null)
            {
                foreach (DiscoveryButton but in buttonList)
                {
                    if (but.isActiveAndEnabled)
                        but.Refresh();
                }
            }
        }

        /// <summary>
        /// Does nothing before the first CreateChildren has run.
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



        void CreateChildren()
        {
            List<string> list = DiscoveryScreen.DB.SortedGameList(string.Empty);
            // Extra inactive buttons leave room for hidden demo or featured results that a
            // search can add beyond the default list.
            buttonList = new DiscoveryButton[list.Count+3+InfluencersDB.Featured.Length];

            for (int i = 0; i < list.Count; ++i)
            {
                string item = list[i];

                GameObject aux = Instantiate(buttonPrefab);
                DiscoveryButton comp = aux.GetComponent<DiscoveryButton>();
                comp.gameID = item;
                aux.transform.SetParent(this.transform, true);
                aux.transform.localScale = Vector3.one;
                buttonList[i] = comp;               
            }

            // Spares get no game ID and stay inactive until FilterElements assigns one; with 20
            // listed games and 4 featured IDs, 7 spares fill slots 20 to 26.
            for (int i = 0; i < 3+InfluencersDB.Featured.Length; ++i)
            {
                GameObject aux = Instantiate(buttonPrefab);
                aux.SetActive(false);
                aux.transform.SetParent(this.transform, true);
                aux.transform.localScale = Vector3.one;

                buttonList[list.Count + i] = aux.GetComponent<DiscoveryButton>();
            }

        }

        /// <summary>
        /// One-character filters are ignored.
        /// </summary>
        public void FilterElements(string filter)
        {
            if (filter.Length == 1)
            return;

            List<string> list = DiscoveryScreen.DB.SortedGameList(filter);
            // Results take the first buttons in order, each activated and switched to its game.
            for (int i = 0; i < list.Count; ++i)
            {
                buttonList[i].gameObject.SetActive(true);
                buttonList[i].ChangeGame(list[i]);
            }

            // Every button past the results is hidden, the spares included.
            for (int i = list.Count; i < buttonList.Length; ++i)
            {
                buttonList[i].gameObject.SetActive(false);
            }
        }
    }
}
