/*
 * Runs the shop's nine-tile matching game and decides its whole outcome up front. StaticInit loads
 * the weighted prize table from config. OnEnable charges the game's coins and groups the current
 * shop's items for the selected category by rank. A weighted prize type then picks which ranked
 * items can be won, and CombinationGenerator lays out a nine-card sequence (three X cards, two
 * each of cards 1–3) in which exactly that many pairs complete before the third X. Each click
 * reveals the next card in that sequence, so the tile chosen never changes the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ArabicSupport;
using FENVEVEX;
using UnityEngine;
using UnityEngine.UI;


namespace SynoRo
{
    public class ShopGame : MonoBehaviour
    {
        private List<DB.Item> itemsDB;
        /// <summary>
        /// Order in which cards are dealt to clicks; the head is the next card and is removed once
        /// shown.
        /// </summary>
        private List<int> prizeSequence = new List<int>();
        /// <summary>
        /// After generation, index 0 is null (the X card) and indexes 1–3 hold the items shown for
        /// cards 1–3.
        /// </summary>
        private List<DB.Item> gamePrizes = new List<DB.Item>();
        private List<ShopGameItem> clickedItems = new List<ShopGameItem>();
        /// <summary>
        /// Static and created in StaticInit, so StaticInit must run before any OnEnable; OnEnable
        /// rebuilds each rank list.
        /// </summary>
        private static Dictionary<char, List<DB.Item>> gameItems;
        /// <summary>
        /// Indexed by card value: slot 0 counts X reveals and slots 1–3 count reveals of each prize
        /// card.
        /// </summary>
        private int[] itemCount;
        private static Prize[] winningTable;
        /// <summary>
        /// Sum of all prize weights; the upper bound for the weighted roll in
        /// GeneratePrizeSequence.
        /// </summary>
        private static int winningMaxWeight;

        [SerializeField] private ShopGameItem[] shopGameItems;

        [SerializeField] private Sprite SpriteX;

        public static void StaticInit()
        {
            JSonArray win = new JSonArray(Config.GetObject("Shop", "Probs") as ArrayList);
            winningTable = new Prize[win.Count()];
            winningMaxWeight = 0;
            for (int i = 0; i < win.Count(); ++i)
            {
                winningTable[i] = new Prize(win.GetJSO(i));
                winningMaxWeight += winningTable[i].Weight;
            }
            gameItems = new Dictionary<char, List<DB.Item>>();
        }

        void OnEnable()
        {
            clickedItems.Clear();
            itemCount = new int[] {0,0,0,0};

            String userSelection    = UIActions.UserSelection;
            int currentShop         = ShopScreen.CurrentShop;

            // Coins are charged as soon as the game opens, before any tile is clicked.
            ShopScreen.ConsumeGameCoins(userSelection);

            if(userSelection.Equals("vehicles"))
            {
                itemsDB   = DB.ShopVehicles[currentShop];
            }
            else if(userSelection.Equals("weapons"))
            {
                itemsDB  = DB.ShopWeapons[currentShop];
            }
            else if(userSelection.Equals("outfits"))
            {
                itemsDB  = DB.ShopOutfits[currentShop];
            }

            foreach(char rankChar in DB.RANK_LIST)
                gameItems[rankChar] = new List<DB.Item>();

            // Classify items by rank
            foreach(DB.Item item in itemsDB)
            {
                // Each item's rank must be one of DB.RANK_LIST, or this lookup fails.
                gameItems[item.rank].Add(item);
            }

            GeneratePrizeSequence();
            PlayClipsManager.PlayClip("GoodLuck", 0f, false);
        }

        private void GeneratePrizeSequence()
        {
            // Weighted roll: with weights 50, 30, 20 and a roll of 65, 65−50 = 15 stays, then
            // 15−30 < 0 picks the second entry.
            int prizeChance = UnityEngine.Random.Range(0, winningMaxWeight);
            Prize prizeType = null;
            foreach(Prize prize in winningTable)
            {
                prizeChance -= prize.Weight;
                if (prizeChance < 0)
                {
                    prizeType = prize;
                    break;
                }
            }
            Dictionary<char, ItemBag> rankedItems = new Dictionary<char, ItemBag>();
            foreach(char rankChar in DB.RANK_LIST)
                rankedItems[rankChar] = new ItemBag(gameItems[rankChar]);

            gamePrizes.Clear();
            // Each rank letter in the prize string draws one item of that rank without
            // replacement; an empty rank yields null and is skipped, so fewer prizes than letters
            // can result.
            foreach (char rankChar in prizeType.Prizes)
            {
                DB.Item item = rankedItems[rankChar].Extract();
                if (item != null) gamePrizes.Add(item); // Item<0..3>
            }
            // The generator gets the number of real prizes, so exactly that many pairs can
            // complete.
            CombinationGenerator t = new CombinationGenerator(gamePrizes.Count); // Template<0..Card8>
            prizeSequence = new List<int>(t.template);
            if (gamePrizes.Count < 3) // matched
            {
                // add unmatched item to gamePrize
                List<DB.Item> allRanks = new List<DB.Item>();
                foreach(ItemBag bag in rankedItems.Values) // items<A..D>
                {
                    allRanks.AddRange(bag.items);
                }
                ItemBag mergedItems = new ItemBag(allRanks);
                // Fills cards up to 3 with decoys from what is left in all ranks; their pairs
                // never complete before the game ends.
                int pairs = 3 - gamePrizes.Count;
                for (int i = 0; i < pairs; ++i)
                {
                    gamePrizes.Add(mergedItems.Extract());
                }
            }
            gamePrizes.Insert(0, null); // Item<1..3>

            // DEBUG
            PrintResult();
        }

        /// <summary>
        /// Compiled in only under TEST_BUILD; otherwise every call is removed.
        /// </summary>
        [System.Diagnostics.Conditional("TEST_BUILD")]
        private void PrintResult()
        {
            string[] result = new string[9];
            for (int i = 0; i < 9; ++i)
            {
                int combination = prizeSequence[i];
                if (combination == 0) result[i] = "X";
                else result[i] = gamePrizes[combination].ID;
            }
        }

        public static string[] StringArray(int[] ia)
        {
            string[] sa = new string[ia.Length];
            for (int i = 0; i < ia.Length; ++i)
            {
                sa[i] = ia[i].ToString();
            }
            return sa;
        }

        /// <summary>
        /// Null entries become "X", matching the X card at index 0 of gamePrizes.
        /// </summary>
        public static string[] StringArray(DB.Item[] ia)
        {
            string[] sa = new string[ia.Length];
            for (int i = 0; i < ia.Length; ++i)
            {
                if (ia[i] != null) sa[i] = ia[i].ID;
                else sa[i] = "X";
            }
            return sa;
        }

        public void ItemClick(ShopGameItem clickedItem)
        {
            // The clicked tile gets whatever card is next in the sequence, whichever tile it is.
            int prizeIndex = prizeSequence[0];
            clickedItem.MatchPair = prizeIndex;

            if (prizeIndex == 0) clickedItem.OnBadItemRevealed();
            
            SetNextSprite(clickedItem);
            prizeSequence.RemoveAt(0);
            // Counted only after the sprite is set, since SetNextSprite reads the same sequence
            // head.
            ++itemCount[prizeIndex];

            // The second reveal of a prize card completes the pair: every clicked tile is told the
            // index, and the item is unlocked and saved right away.
            if (prizeIndex != 0 && itemCount[prizeIndex] == 2)
            {
                foreach(ShopGameItem item in clickedItems)
                    item.Match(prizeIndex);

                PersistentData.UnlockItem(gamePrizes[prizeIndex].ID);
                PersistentData.Save();
                if (gamePrizes[prizeIndex].rank == 'D')
                    PlayClipsManager.PlayClip("EpicItem", 100f, false);
            }

            // Game over
            int availTileCount = prizeSequence.FindAll(x => x != 0).Count;
            // The game ends on the third X or when only X cards remain in the sequence.
            if (itemCount[0] == 3 || availTileCount == 0)
            {
                foreach(ShopGameItem sgi in shopGameItems) {
                    Button btn = sgi.GetComponentInChildren<Button>();
                    if (btn != null) btn.enabled = false;
                }
                UIActions.ShowInputBlocker(true);
                if (itemCount[0] == 3)
                    foreach(ShopGameItem sgi in shopGameItems)
                        sgi.GameLostMatch();

                int got_prize = 0; // 0:LOST 1-3:WON
                // Reward slots are numbered in order of won pairs, so winning cards 1 and 3 puts
                // gamePrizes[1] in slot 1 and gamePrizes[3] in slot 2.
                for(int pr_idx=1; pr_idx<4; ++pr_idx)
                    if (itemCount[pr_idx] == 2)
                    {
                        ++got_prize;
                        SetRewardSprite(got_prize, gamePrizes[pr_idx].ID);
                        OmniataEvents.TrackItem(gamePrizes[pr_idx].ID, gamePrizes[pr_idx].type, ""+gamePrizes[pr_idx].rank);
                    }
                OmniataEvents.TrackShopGame(got_prize);
                // Supress remaining card
                foreach(ShopGameItem sgi in shopGameItems)
                    if (!clickedItems.Contains(sgi)) {
                        SetNextSprite(sgi);
                        prizeSequence.RemoveAt(0);
                    }
                bool wonItems = got_prize > 0;
                StartCoroutine(CoEndGame(wonItems));
            }
        }

        /// <summary>
        /// Fires GameFinished after 0.4 s, then after 1 more second either shows the reward or the
        /// game over screen.
        /// </summary>
        IEnumerator CoEndGame(bool gotPrize)
        {
            yield return new WaitForSeconds(0.4f);
            UIEvents.ShopEvents.GameFinished.Invoke();
            yield return new WaitForSeconds(1f);

            if (gotPrize)
                UIEvents.ShopEvents.ShowItemsReward.Invoke();
            else
                UIEvents.ShopEvents.GameOver.Invoke();
        }

        private void SetRewardSprite(int count, String itemID)
        {
            // Counts outside 1–3 fire nothing.
            switch (count)
            {
                case 1: 
					UIEvents.ShopEvents.ItemReward1.Invoke(itemID); 
					break;
                case 2:
					UIEvents.ShopEvents.ItemReward2.Invoke(itemID); 
					break;
                case 3:
					UIEvents.ShopEvents.ItemReward3.Invoke(itemID); 
					break;
            }
        }

        void SetNextSprite(ShopGameItem item)
        {
            // Reads the head without removing it; callers remove it after this call.
            int combination = prizeSequence[0];
            if (combination != 0)
                item.Init(DB.GetAssetSprite(gamePrizes[combination].ID));
            else
                item.Init(SpriteX);
            clickedItems.Add(item);
        }

        private class Prize
        {
            public int Weight;
            /// <summary>
            /// One rank letter per prize that can be won.
            /// </summary>
            public String Prizes;

            public Prize(JSonObject js)
            {
                Weight = js.GetInt("Weight");
                Prizes = js.GetString("Prize");
            }
        }

        private class ItemBag
        {
            public List<DB.Item> items = new List<DB.Item>();
            private int maxWeight;

            /// <summary>
            /// Copies the list, so extraction never changes the shared rank lists it came from.
            /// </summary>
            public ItemBag(List<DB.Item> input)
            {
                foreach(DB.Item item in input)
                {
                    items.Add(item);
                    maxWeight += item.weight;
                }
            }

            /// <summary>
            /// Pick up item based on Random(0, maxWeight)
            /// If bRemove is true, extracted item is removed from bag
            /// </summary>
            /// <returns>Item if pcikedup, null if bag is empty</returns>
            public DB.Item Extract(bool bRemove = true)
            {
                // Weighted pick: with weights 5, 3, 2 and a roll of 7, 7−5 = 2, then 2−3 < 0 picks
                // the second item; removing it leaves maxWeight 7. An empty bag returns null.
                int prizeParcel = UnityEngine.Random.Range(0, maxWeight);
                for (int i=0; i < items.Count; ++i)
                {
                    prizeParcel -= items[i].weight;
                    if (prizeParcel < 0)
                    {
                        DB.Item pickedup = items[i];
                        if (bRemove) {
                            maxWeight -= items[i].weight;
                            items.RemoveAt(i);
                        }
                        return pickedup;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Builds the nine-card layout by random draws without replacement, backtracking so the
        /// number of pairs completed before the third X equals the target.
        /// </summary>
        private class CombinationGenerator
        {
            /// <summary>
            /// Starts at zero and counts pairs completed so far; the constructor argument of the
            /// same name goes to target.
            /// </summary>
            int prizeCount;
            int target;
            int current;
            List<int> ts = new List<int>(); // unselected cards
            int[] cardcount = new int[4];
            /// <summary>
            /// Marks which card values completed a pair before the game ended; FixIndexes reads it.
            /// </summary>
            bool[] prizecards = new bool[4];
            public int[] template = new int[9];

            public CombinationGenerator(int prizeCount)
            {
                ts.Add(0);ts.Add(0);ts.Add(0);
                ts.Add(1);ts.Add(1);
                ts.Add(2);ts.Add(2);
                ts.Add(3);ts.Add(3);
                target = prizeCount;
                Generate();
            }

            /// <summary>
            /// Each draw is kept if the prefix is still valid; otherwise it is undone and retried
            /// up to 20 times. If all retries fail, one more card is dropped only when the
            /// remaining prefix itself fails the check, and the outer loop goes on until nine cards
            /// are placed.
            /// </summary>
            void Generate()
            {
                do {
                    AddCard();
                    if (!IsValidCombination()) {
                        RemoveCard();
                        for (int i = 0; i < 20; ++i)
                        {
                            AddCard();
                            if (IsValidCombination()) break;
                            RemoveCard();
                            
                        }
                        if (!IsValidCombination()) RemoveCard();
                    }
                }
                while (current < 9);
                FixIndexes();
            }

            void AddCard()
            {
                int cardIdx = UnityEngine.Random.Range(0, ts.Count);
                int card = ts[cardIdx];
                ts.RemoveAt(cardIdx);
                template[current] = card;
                ++cardcount[card];

                // A pair counts only if completed before the third X.
                if (card > 0 && cardcount[card] == 2 && !IsGameEnded())
                {
                    ++prizeCount;
                    prizecards[card] = true;
                }
                ++current;
            }

            void RemoveCard()
            {
                --current;
                int card = template[current];
                ts.Add(card);

                // The same check as AddCard, run before the count drops, so removing the last card
                // exactly undoes its effect on prizeCount.
                if (card > 0 && cardcount[card] == 2 && !IsGameEnded())
                {
                    --prizeCount;
                    prizecards[card] = false;
                }
                --cardcount[card];
            }

            bool IsValidCombination()
            {
                // Before the game ends, prizeCount may not exceed target; once the third X is down
                // it must equal target.
                return (target >= prizeCount && !IsGameEnded())
                || (IsGameEnded() && prizeCount == target);
            }

            bool IsGameEnded()
            {
                return cardcount[0] == 3;
            }

            /// <summary>
            /// Renumbers cards so the completed pairs use values 1..target, matching the real
            /// prizes stored at gamePrizes[1..target]. For example, target 1 with only card 3
            /// paired swaps 1 and 3; target 2 with pairs 1 and 3 swaps 2 and 3.
            /// </summary>
            void FixIndexes()
            {
                if (target == 0) return; // nothing to fix

                if (target > 0 && !prizecards[1])
                {
                    if (prizecards[3]) SwapInTemplate(1, 3);
                    else               SwapInTemplate(1, 2);
                }
                if (target > 1 && !prizecards[2])
                {
                    SwapInTemplate(2, 3);
                }
            }

            /// <summary>
            /// Exchanges every occurrence of a and b in the template.
            /// </summary>
            void SwapInTemplate(int a, int b)
            {
                for (int i = 0; i < template.Length; ++i)
                {
                    if (template[i] == a)
                        template[i] = b;
                    else if (template[i] == b)
                        template[i] = a;
                }
            }
        }
    }
}
