using UnityEngine;
using System.Collections;
using FENVEVEX;

namespace SynoRo
{
    public class RateMessage : MonoBehaviour 
    {
        /// <summary>
        /// RateShownLevel nunca más volverá a ser mostrada.
        /// </summary>
        private const int neverAgain = 999;

        /// <summary>
        /// The rate title key in localization file
        /// </summary>
        private const string RATE_TITLE = "_RATE_TITLE";

        /// <summary>
        /// The rate body key in localization file
        /// </summary>
        private const string RATE_BODY = "_RATE_BODY";

        /// <summary>
        /// The rate yes key in localization file
        /// </summary>
        private const string RATE_YES = "_RATE_YES";

        /// <summary>
        /// The rate no key in localization file
        /// </summary>
        private const string RATE_NO = "_RATE_NO";

        /// <summary>
        /// The rate later key in localization file
        /// </summary>
        private const string RATE_LATER = "_RATE_LATER";

        // Los niveles en los que se debe mostrar el rate.
        private static readonly int[] levelToShow = new int[] { 10, 24 };
        /// <summary>
        /// This is 24 with the current table; adding a later level raises it automatically.
        /// </summary>
        private static readonly int lastLevelToShow = Mathf.Max(levelToShow);
        
        private void Start()
        {
            bool show = false;

            // Once RateShownLevel passes the last listed level, no condition below is checked.
            if (PersistentData.RateShownLevel <= lastLevelToShow)
            {
                // Si aún el juego no completó el nivel final,
                // me fijo si alguno de estos casos se cumple.
                int i = 0;
                while (i < levelToShow.Length && !show)
                {
                    // A listed level shows the prompt only if it is above the stored level. For
                    // example, choosing "later" at level 10 stores 10, so level 10 is skipped but
                    // 24 still shows.
                    show = levelToShow[i] == PersistentData.CurrentLevel && levelToShow[i] > PersistentData.RateShownLevel;
                    i++;
                }
            
                // A completed game still gets the prompt even when the current level is not
                // listed.
                if (!show && i == levelToShow.Length)
                {    
                    show = PersistentData.RateShownLevel < neverAgain && PersistentData.CurrentGameCompleted;
                }
            }
            
            if (show)
            {
                StartCoroutine(CoShowRate());
            }
        }

        // Muestra el modal de la plataforma para que el usuario califique.
        private IEnumerator CoShowRate()
        {
            // Localización.
            string title = Localization.GetString(RATE_TITLE);
            string body = Localization.GetString(RATE_BODY);
            string yes = Localization.GetString(RATE_YES);
            string no = Localization.GetString(RATE_NO);
            string later = Localization.GetString(RATE_LATER);

            // Muestro el mensaje.
            yield return HYRoot.StartCo(HYRoot.MessageBox.Show(title, body, new string[] { yes, no, later }));

            // Según el botón precionado realizo las acciones correspondientes.
            switch (HYRoot.MessageBox.ButtonPressed)
            {
                // Button indices follow the array order: yes, no, later.
                case 0:
                    // Llamo al lugar correspondiente para calificar y
                    // nunca vuelvo a mostrar el mensaje.
                    Rate.RateUs();
                    PersistentData.RateShownLevel = neverAgain;
                    break;
                case 1:
                    // Nunca vuelvo a mostrar el mensaje.
                    PersistentData.RateShownLevel = neverAgain;
                    break;
                case 2:
                    // Si el juego ha finalizado entonces no lo vuelvo a mostrar,
                    // sino entonces que lo vuelva a mostrar en niveles posteriores.
                    if (PersistentData.CurrentGameCompleted)
                    {
                        PersistentData.RateShownLevel = neverAgain;
                    }
                    else
                    {
                        // Storing the current level leaves only later listed levels eligible.
                        PersistentData.RateShownLevel = PersistentData.CurrentLevel;
                    }
                    break;
            }
        }
    }
}
