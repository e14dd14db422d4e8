/*
 * Static helpers that put gameplay and purchase facts into string dictionaries and send each one
 * as a named analytics event, with the analyzer API type. Chapter purchase and activation events
 * take the chapter id as an argument; the level, shop and item events read the current chapter id
 * from SynoRoRoot.
 */
using System.Collections.Generic;

namespace SynoRo
{	
    public class OmniataEvents
    {
		/// <summary>
		/// An empty instance constructor; every tracking method is static.
		/// </summary>
		public OmniataEvents ()
		{
		}

		public static void TrackChapter(string gameID)
		{            
			Dictionary<string, string> data = new Dictionary<string, string>();
			
			data.Add("chapterId", gameID);
			
			FENVEVEX.Analytics.Track("Chapter_Purchase", data, omniata.API_Type.ANALYZER);
		}

		public static void TrackActivation(string gameID)
		{            
			Dictionary<string, string> data = new Dictionary<string, string>();
			
			data.Add("chapterId", gameID);
			
			FENVEVEX.Analytics.Track("Chapter_Activation", data, omniata.API_Type.ANALYZER);
		}

		public static void TrackLevel(string result, int matchCoins, float progress)
		{            
			Dictionary<string, string> data = new Dictionary<string, string>();
			
			data.Add("chapterId", SynoRoRoot.GameID);
			// The level number comes from the last level played, not from the value passed in.
			data.Add("level", SynoRoRoot.LastLevelPlayed.ToString());
			data.Add("match_coins", matchCoins.ToString());
			// Progress has two decimals, for example 0.456 becomes 0.46, and the decimal separator
			// follows the current culture.
			data.Add("progress", progress.ToString("0.00"));
			data.Add("result", result);
			
			FENVEVEX.Analytics.Track("Level_Attempt", data, omniata.API_Type.ANALYZER);
		}

		public static void TrackShopGame(int numPrizes)
		{            
			Dictionary<string, string> data = new Dictionary<string, string>();
			
			data.Add("chapterId", SynoRoRoot.GameID);			
			// Sent as max_level_played, but its value is read from CurrentLevel.
			data.Add("max_level_played", PersistentData.CurrentLevel.ToString());
			data.Add("num_prizes", numPrizes.ToString());

			FENVEVEX.Analytics.Track("Shop_Game", data, omniata.API_Type.ANALYZER);
		}

		/// <summary>
		/// Tracks the item.
		/// </summary>
		/// <param name="itemName">ItemId.</param>
		/// <param name="itemType">Skin or Decoration Type.</param>
		/// <param name="epicType">Item Epic Type.</param>
		public static void TrackItem(string itemName, string itemType, string epicType)
		{
			bool unique = false;

			Dictionary<string, string> data = new Dictionary<string, string>();

			data.Add("chapterId", SynoRoRoot.GameID);			
			data.Add("type", itemType);
			data.Add("rank", epicType);			
			data.Add("item_name", itemName);
			// unique is never set to true here, so it is always sent as the text False.
			data.Add("unique", unique.ToString());

			FENVEVEX.Analytics.Track("Item", data, omniata.API_Type.ANALYZER);
		}
    }
}
