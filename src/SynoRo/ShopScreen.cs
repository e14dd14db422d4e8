/*
 * Runs the per-world shop. Opening a shop grants that world's two configured gifts the first time,
 * loads the three attempt prices from config, and marks each purchase button available or locked
 * against the player's coins. The shop id is kept in static state and used 1-based to index both
 * the gift flags in PersistentData and the config lists, so OpenShop must run before
 * ConsumeGameCoins or CurrentShop return anything meaningful. Spending coins goes through
 * ConsumeGameCoins, which refreshes the buttons and saves.
 */
using UnityEngine;
using System.Collections;

namespace SynoRo {
    public static class ShopScreen {
       
        private static int weaponAttemptPrice;
        private static int outfitAttemptPrice;
        private static int vehicleAttemptPrice = 0;
        private static int currentShopID;




        public static void OpenShop(int shopId ) {
            currentShopID = shopId;
            SetUpShopScreen();
        }


        /// <summary>
        /// Pads the saved flag list with false up to world entries, writes it back even on a pure
        /// read, and returns the flag at world - 1. For world 3 with one stored flag, two falses
        /// are added and gifts[2] is false. World must be 1 or more.
        /// </summary>
        public static bool GiftGivenInThisWorld( int world ) {
            var gifts = PersistentData.ShopsGifts;
            var index = world - 1;



            if ( gifts == null ) {
                gifts = new ArrayList();
            }

            for( int i = gifts.Count; i < world; i++ ) {
                gifts.Add( false );
            }

            PersistentData.ShopsGifts = gifts;
            return (bool) gifts[index];
        }


        private static void SetUpShopScreen() {
            var bGiftGiven = false;

            // Gifts are granted and flagged before prices and buttons load, and the flag is
            // written back so reopening this world's shop grants nothing.
            if ( GiftGivenInThisWorld( currentShopID ) == false ) {
                GiveGifts();
                var gifts = PersistentData.ShopsGifts;
                gifts[currentShopID - 1] = true;
                PersistentData.ShopsGifts = gifts;

                bGiftGiven = true;
            }

            // Prices must load before SetupButtons, which compares coins against them.
            LoadPrices();
            SetupButtons();

            if ( bGiftGiven == true ) {
                UIEvents.ShopEvents.ItemsGift.Invoke();

                PlayClipsManager.PlayClip( "ShopGiftW" + currentShopID, 0f, true );
            }
            UIEvents.ShopEvents.OpenShop.Invoke();
        }


        private static void SetupButtons() {
            var currentCoins = PersistentData.Coins;

            string s = string.Empty;


            // Equal counts as affordable: 100 coins against a price of 100 gives available.
            s = ( currentCoins >= vehicleAttemptPrice ) ? "available" : "locked";
            UIEvents.ShopEvents.ButtonVehiclesState.Invoke( s );


            s = ( currentCoins >= weaponAttemptPrice ) ? "available" : "locked";
            UIEvents.ShopEvents.ButtonWeaponsState.Invoke( s );


            s = ( currentCoins >= outfitAttemptPrice ) ? "available" : "locked";
            UIEvents.ShopEvents.ButtonOutfitsState.Invoke( s );
        }


        private static void GiveGifts() {
            var list = FENVEVEX.Config.GetObject( "Shops", "Gifts" ) as ArrayList;
            var level = list[currentShopID - 1] as Hashtable;
            var gift1 = (string) level["Gift1"];
            var gift2 = (string) level["Gift2"];



            // UserSelection is set just before each reward event, so handlers of ItemReward1 read
            // WEAPONS and those of ItemReward2 read VEHICLES.
            UIActions.UserSelection = RewardItem.WEAPONS;
            UIEvents.ShopEvents.ItemReward1.Invoke( gift1 );


            UIActions.UserSelection = RewardItem.VEHICLES;
            UIEvents.ShopEvents.ItemReward2.Invoke( gift2 );


            SynoRoRoot.SelectWeapon( gift1 );
            SynoRoRoot.SelectVehicle( gift2 );


            if ( DB.IsUnlocked( gift1 ) == false ) {
                DB.Unlock( gift1 );
            }

            if ( DB.IsUnlocked( gift2 ) == false ) {
                DB.Unlock( gift2 );
            }
        }


        /// <summary>
        /// Category matching is exact and case-sensitive. An unknown category deducts nothing, but
        /// the buttons are still refreshed and the data saved.
        /// </summary>
        public static void ConsumeGameCoins( string cat ) {

            if ( cat.Equals( "vehicles" ) ) {
                PersistentData.AddCoins( -( vehicleAttemptPrice ) );

            } else if ( cat.Equals( "weapons" ) ) {
                PersistentData.AddCoins( -( weaponAttemptPrice ) );

            } else if ( cat.Equals( "outfits" ) ) {

                if ( IsOutfitAttemptFree() == false ) {
                    PersistentData.AddCoins( -( outfitAttemptPrice ) );
                }

            }

            SetupButtons();
            PersistentData.Save();
        }


        private static bool IsOutfitAttemptFree() {
            return false;
        }


        private static void LoadPrices() {
            var list = FENVEVEX.Config.GetObject( "Shops", "Prices" ) as ArrayList;
            var level = list[currentShopID - 1] as Hashtable;


            // Config holds prices as strings, and a value that isn't an integer makes int.Parse
            // throw.
            vehicleAttemptPrice = int.Parse( (string) level["VehicleAttempt"] );
            weaponAttemptPrice = int.Parse( (string) level["WeaponAttempt"] );
            outfitAttemptPrice = int.Parse( (string) level["OutfitAttempt"] );



            UIEvents.ShopEvents.UpdateVehiclesPrice.Invoke( vehicleAttemptPrice.ToString() );
            UIEvents.ShopEvents.UpdateWeaponsPrice.Invoke( weaponAttemptPrice.ToString() );
            UIEvents.ShopEvents.UpdateOutfitsPrice.Invoke( outfitAttemptPrice.ToString() );
        }

        public static int CurrentShop {
            get {
                return currentShopID;
            }
        }
    } // class ShopScreen
} // namespace SynoRo
