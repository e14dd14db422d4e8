/*
 * Settings read by VehicleDamage on collision. The speed relative to the contact normal is capped
 * at MaxSpeed, so a head-on hit at 10 with MaxSpeed 20 deals half of DamageDealtAtMaxSpeed.
 */
using UnityEngine;

namespace SynoRo
{
    public class VehicleDamageDealer : MonoBehaviour
    {
        //
        // Fields
        //

        [Tooltip("The damage dealt at the specifed speed or higher. Lower speeds deal scaled-down damage.")]
        public float m_damageDealtAtMaxSpeed = 1.0f;

        /// <summary>
        /// VehicleDamage divides the capped impact speed by this value to get a fraction from 0 to
        /// 1.
        /// </summary>
        [Tooltip("Speed at which 'Damage Dealt At Max Speed' refers to. Speeds higher than this won't deal any more damage.")]
        public float m_MaxSpeed = 20.0f;


        //
        // Properties
        //

        public float DamageDealtAtMaxSpeed
        {
            get { return m_damageDealtAtMaxSpeed; }
        }

        public float MaxSpeed
        {
            get { return m_MaxSpeed; }
        }
    }
}
