/*
 * Raises OnEmptySearch when the search text becomes null or empty; other values are ignored here.
 */
using UnityEngine;

using UnityEngine.Events;

namespace SynoRo
{
    public class DiscoverySearch : MonoBehaviour
    {

        public UnityEvent OnEmptySearch;

        public void SearchChanged(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                OnEmptySearch.Invoke();
            }
        }
    }
}
