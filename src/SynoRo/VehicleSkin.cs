/*
 * Serialized skin data: sprites for vehicle parts and wheels keyed by name, plus point-of-interest
 * offsets. The two Find methods search the sprite lists by name for whatever code applies the
 * skin.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SynoRo
{
    [System.Serializable]
    public struct VehicleSkin
    {
        [System.Serializable]
        public struct StringAndSprite
        {
            public string name;
            public Sprite sprite;
        }

        [System.Serializable]
        public struct PointOfInterestOffset
        {
            public VehicleController.PointOfInterest pointOfInterest;
            public Vector2 offset;
        }

        public List<StringAndSprite> partSprites;
        public List<StringAndSprite> wheelSprites;
        public PointOfInterestOffset[] pointOfInterestOffsets;

        /// <summary>
        /// Linear search in which the first entry with a matching name wins if names repeat. With
        /// no match it returns false and sets newSprite to null. partSprites must be assigned,
        /// since it is enumerated directly.
        /// </summary>
        public bool FindPartSprite(string partName, out Sprite newSprite)
        {
            bool foundSprite = false;
            newSprite = null;

            foreach (StringAndSprite item in partSprites)
            {
                if (item.name == partName)
                {
                    newSprite = item.sprite;
                    foundSprite = true;
                    break;
                }
            }

            return foundSprite;
        }

        /// <summary>
        /// Same search over wheelSprites, with the same first-match and not-found rules.
        /// </summary>
        public bool FindWheelSprite(string wheelName, out Sprite newSprite)
        {
            bool foundSprite = false;
            newSprite = null;

            foreach (StringAndSprite item in wheelSprites)
            {
                if (item.name == wheelName)
                {
                    newSprite = item.sprite;
                    foundSprite = true;
                    break;
                }
            }

            return foundSprite;
        }
    }
}
