/*
 * Relays game outcomes for one shop item to inspector-bound UnityEvents. Other code assigns
 * MatchPair, then calls Match or GameLostMatch, and only the event that fits that pair number
 * fires.
 */
using UnityEngine;

namespace SynoRo {
    public class ShopGameItem : MonoBehaviour {
        public UnityEngine.UI.Image icnItem;


        [HeaderAttribute( "Matches" )]
        public UnityEngine.Events.UnityEvent Match1;
        public UnityEngine.Events.UnityEvent Match2;
        public UnityEngine.Events.UnityEvent Match3;
        public UnityEngine.Events.UnityEvent MatchLost;


        [HeaderAttribute( "Reveal" )]
        public UnityEngine.Events.UnityEvent BadReveal;




        void Start() {
        }


        void OnEnable() {
            // Resetting to -1 on each enable means neither Match (which reacts only to 1–3) nor
            // GameLostMatch (which needs 0) fires until a new pair is assigned.
            MatchPair = -1;
        }



        [System.Diagnostics.Conditional( "TEST_BUILD" )]
        void CheckVars() {
        }



        public void Init( Sprite sprite ) {
            this.icnItem.sprite = sprite;
        }




        public void GameLostMatch() {
            if (this.MatchPair == 0) {
                this.MatchLost.Invoke();
            }
        }


        public void OnBadItemRevealed() {
            this.BadReveal.Invoke();
        }





        /// <summary>
        /// Fires only when n equals the assigned pair and is 1, 2 or 3. With MatchPair 2, Match(2)
        /// raises Match2 and Match(3) raises nothing.
        /// </summary>
        public void Match(int n) {
            if (n == this.MatchPair) {
                switch (n) {
                    case 1:
                        this.Match1.Invoke();
                        break;

                    case 2:
                        this.Match2.Invoke();
                        break;

                    case 3:
                        this.Match3.Invoke();
                        break;
                }
            }
        }






        public int MatchPair {
            private get;
            set;
        }



    } // class ShopGameItem
} // namespace SynoRo
