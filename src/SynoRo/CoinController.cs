/*
 * An ItemController for coins whose value is read from the config's Coins/Value entry at Awake,
 * replacing the serialized default of 500. Collecting a coin runs no extra logic here.
 */
using UnityEngine;

namespace SynoRo
{
    public class CoinController : ItemController
    {
        [Tooltip("The value of this coins.")]
        [HideInInspector]
        public int m_value = 500;

        public int Value
        {
            get
            {
                return m_value;
            }
        }

        public override SynoRo.ItemType ItemType {
            get {
                return SynoRo.ItemType.Coin;
            }
        }

        public override void Awake()
        {
            base.Awake();
            m_value = FENVEVEX.Config.GetInt( "Coins" , "Value" );
        }

        public override void OnItemCollected()
        {
        }

    }

}
