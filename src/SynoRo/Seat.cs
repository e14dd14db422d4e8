using UnityEngine;

namespace SynoRo
{
    // This component is used to keep track of a passengers spawn location, and to manage
    // the possibility that a passenger may be on this seat, or not exist at all.

    public class Seat : MonoBehaviour
    {
        #region Serialized Variables

        /// <summary>
        /// The role that this seat provides
        /// </summary>
        [SerializeField]
        private SeatRole m_seatRole;

        /// <summary>
        /// The character that is occupying this seat.
        /// </summary>
        [SerializeField, Tooltip("The character that is occupying this seat.")]
        private PassengerController m_passenger;

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the role that this seat has
        /// </summary>
        public SeatRole SeatRole
        {
            // Set only in the inspector, so the role is fixed at runtime.
            get
            {
                return m_seatRole;
            }
        }

        /// <summary>
        /// Gets the passenger on this seat (if any)
        /// </summary>
        public PassengerController Passenger
        {
            get
            {
                // Null when the seat was empty or has been ejected.
                return m_passenger;
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Calls a passenger to eject from their seat
        /// </summary>
        public void Eject()
        {
            // If we have a passenger in this seat, then we eject them
            if (m_passenger != null)
            {
                // Eject the passenger
                m_passenger.Eject();

                // We nullify the reference to the passenger, since they're no longer on this seat
                m_passenger = null;
            }
        }

        #endregion
    }
}
