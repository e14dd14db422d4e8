/*
 * Swaps sprites on a fixed set of UI images for ones fetched through
 * SynoRoRoot.Loader.LoadImageFromMain, using each sprite's current name as the key. A plain image
 * is reloaded in place. An image with ButtonStates has every per-state sprite reloaded by name,
 * and the image serves as a scratch target for each load. A live instance must have run Awake
 * before the static LoadSprites is called.
 */
using System.Collections.Generic;
using FENVEVEX;
using UnityEngine;
using UnityEngine.UI;


namespace SynoRo
{
    public class DynamicSprites : MonoBehaviour
    {
        [SerializeField] private Image[] dynamicImages;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy; the static LoadSprites reads the image list only
        /// through it, so it fails while no instance is alive.
        /// </summary>
        private static DynamicSprites Instance = null;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        public static void LoadSprites()
        {
            foreach (Image dynamicImage in Instance.dynamicImages)
            {
                ButtonStates buttonStates = dynamicImage.GetComponent<ButtonStates>();
                if (buttonStates == null)
                {
                    // Plain image: the current sprite's name is the key, and the loader writes
                    // straight into this image.
                    SynoRoRoot.Loader.LoadImageFromMain(dynamicImage.sprite.name, dynamicImage);
                    continue;
                }
                
                //In the case that is a button we need to update all states sprites
                Sprite defaultSprite = dynamicImage.sprite;
                // Caches loaded sprites by name, so two states using the same sprite (e.g. Normal
                // and Highlighted) trigger one load and both get the same loaded sprite.
                Dictionary<string, Sprite> spriteMap = new Dictionary<string, Sprite>();
                // check states
                foreach (ButtonStates.StateElement state in buttonStates.States)
                {
                    if (state.NormalSprite != null)
                    {
                        if (!spriteMap.ContainsKey(state.NormalSprite.name))
                        {
                            // The image is borrowed as the load target, and whatever sprite it
                            // holds after the call is taken as the loaded one; the other three
                            // state branches below work the same way.
                            SynoRoRoot.Loader.LoadImageFromMain(state.NormalSprite.name, dynamicImage);
                            spriteMap.Add(state.NormalSprite.name, dynamicImage.sprite);
                        }
                        state.NormalSprite = spriteMap[state.NormalSprite.name];
                    }
                        
                    if (state.HighlightedSprite != null)
                    {
                        if (!spriteMap.ContainsKey(state.HighlightedSprite.name))
                        {
                            SynoRoRoot.Loader.LoadImageFromMain(state.HighlightedSprite.name, dynamicImage);
                            spriteMap.Add(state.HighlightedSprite.name, dynamicImage.sprite);
                        }
                        state.HighlightedSprite = spriteMap[state.HighlightedSprite.name];
                    }

                    if (state.PressedSprite != null)
                    {
                        if (!spriteMap.ContainsKey(state.PressedSprite.name))
                        {
                            SynoRoRoot.Loader.LoadImageFromMain(state.PressedSprite.name, dynamicImage);
                            spriteMap.Add(state.PressedSprite.name, dynamicImage.sprite);
                        }
                        state.PressedSprite = spriteMap[state.PressedSprite.name];
                    }

                    if (state.DisabledSprite != null)
                    {
                        if (!spriteMap.ContainsKey(state.DisabledSprite.name))
                        {
                            SynoRoRoot.Loader.LoadImageFromMain(state.DisabledSprite.name, dynamicImage);
                            spriteMap.Add(state.DisabledSprite.name, dynamicImage.sprite);
                        }
                        state.DisabledSprite = spriteMap[state.DisabledSprite.name];
                    }
                }
                // Puts back the sprite the image had before its state sprites borrowed it as a
                // load target.
                dynamicImage.sprite = defaultSprite;
            }
        }
    }
}
