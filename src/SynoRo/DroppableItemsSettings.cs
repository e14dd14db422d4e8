/*
 * A ScriptableObject asset holding an integer array of item settings.
 */
using UnityEngine;

namespace SynoRo
{
    public class DroppableItemsSettings : ScriptableObject
    {
        public int[] itemsSettings;
    }

}
