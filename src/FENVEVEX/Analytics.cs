using UnityEngine;

using System.Collections.Generic;

using omniata;
namespace FENVEVEX {
	// Macros for analytics
	public static class Analytics {
		static omniata.OmniataComponent oc = null;
		static string gameVersion = string.Empty;
		static bool enabled = false;
		static Dictionary<string, int> buttonsClicks;
		static Dictionary<string, int> buttonsImpressions;
		
		/// <summary>
		/// Must run before any other method here, because it creates the component and both button
		/// dictionaries. The SDK is initialised even when analytics is off; the flag only gates
		/// tracking calls.
		/// </summary>
		public static void StaticInit()
		{
			oc = HYRoot.Instance.gameObject.AddComponent<omniata.OmniataComponent>();
			string OmniataAPIKey = Config.GetString(Config.platformString, "OmniataAPIKey");
			enabled = Config.GetBool(Config.platformString, "Analytics");
			string uniqueId = SystemInfo.deviceUniqueIdentifier;
			gameVersion = Application.version;
			oc.Initialize(OmniataAPIKey, uniqueId);
			buttonsClicks = new Dictionary<string, int>();
			buttonsImpressions = new Dictionary<string, int>();
		}

		public static void TrackLoad() 
		{
			if(!enabled)
				return;

			var parameters = new Dictionary<string, string> ();
			parameters.Add("om_bundle_version", gameVersion);
			oc.TrackLoad(parameters);
		}

		/// <summary>
		/// Button counts are cleared here even when analytics is disabled, since only Track checks
		/// the flag.
		/// </summary>
		public static void TrackOmUser(string gameDefVersion) 
		{
			var parameters = new Dictionary<string, string> ();
			parameters.Add("gameDefVersion", gameDefVersion);
			Track("om_user", parameters, omniata.API_Type.ANALYZER);
			TrackButtonsAnalytics();
		}
		
		public static void TrackRevenue(decimal total, string currencyCode) 
		{
			if(!enabled)
				return;

			var parameters = new Dictionary<string, string> ();
			oc.TrackRevenue(total, currencyCode, parameters);
		}

		public static void TrackAlias() 
		{
			if(!enabled)
				return;
			
			var parameters = new Dictionary<string, string> ();
			parameters.Add("om_idfa", HYRoot.AppInfo.IDFA);
			oc.Track("om_alias", parameters, omniata.API_Type.ACQUIRER);
		}

		public static void Track(string eventType, Dictionary<string, string> parameters, API_Type type) 
		{
			if(!enabled)
				return;

			oc.Track(eventType, parameters, type);
		}
		
		// Gets a button and increments the click count
		public static void AddButtonClick(string buttonName) 
		{
			// Counting ignores the enabled flag, and the first click of a name stores 1.
			int value = 0;
			if(buttonsClicks.TryGetValue(buttonName, out value)) {
				value ++;
				
				// We need to replace the element due to a C# restriction for value types
				buttonsClicks[buttonName] = value;
			} else {
				buttonsClicks.Add(buttonName, 1);
			}
		}

		// Gets a button and increments the impression count
		public static void AddButtonImpression(string buttonName) 
		{
			int value = 0;
			if(buttonsImpressions.TryGetValue(buttonName, out value)) {
				value ++;
				
				// We need to replace the element due to a C# restriction for value types
				buttonsImpressions[buttonName] = value;
			} else {
				buttonsImpressions.Add(buttonName, 1);
			}
		}
		
		// We send an event with the info about how many impressions/clicks every button
		// has had in a session
		public static void TrackButtonsAnalytics() {
			// Only buttons with an impression are reported; clicks on other names are dropped when
			// the dictionaries are cleared. Each button adds three parameters, so an event carries
			// three buttons: 7 buttons give events of 3, 3 and 1 buttons, with suffixes restarting at 1.
			var parameters = new Dictionary<string, string>();
			int cont = 0;
			const int omniataMaxParamsPerEvent = 10; // Omniata Limitation. 10 KeyValuePair per event maximum
			int clicks = 0;

			// We iterate the impressions since buttons always have an impression (their existence) but might not 
			// have registered any click
			foreach(KeyValuePair<string, int> thisButton in buttonsImpressions) {
				clicks = 0;
				// We add to our dictionary the name of the button
				parameters.Add("ButtonName" + (cont+1), thisButton.Key);
				
				// We add the number of clicks
				buttonsClicks.TryGetValue(thisButton.Key, out clicks);
				// TryGetValue leaves clicks at 0 for buttons never clicked.
				parameters.Add("ButtonClicks" + (cont+1), clicks.ToString());

				// We add the number of impressions
				parameters.Add("ButtonImpressions" + (cont+1), buttonsImpressions[thisButton.Key].ToString());
				cont ++;
				
				// If we arrive to our max, we track and create a new dictionary
				if(cont == omniataMaxParamsPerEvent / 3) {
					Analytics.Track("ButtonsAnalytics", parameters, omniata.API_Type.ANALYZER);
					parameters = new Dictionary<string, string>();
					cont = 0;
				}
			}

			// Send every event that has yet to be sent
			if(cont > 0){
				Analytics.Track("ButtonsAnalytics", parameters, omniata.API_Type.ANALYZER);
			}

			// Clear the button dictionaries
			buttonsClicks.Clear();
			buttonsImpressions.Clear();
		}

		//  We send the token of the device so that omniata can handle the Push Notifications
		public static void EnablePushNotifications(string devToken)
		{
			if(!enabled)
				return;

			Dictionary<string,string> parameters=new Dictionary<string,string>();
			// Other platforms send nothing.
			if(Application.platform == RuntimePlatform.Android){
				parameters.Add("om_registration_id",devToken);
				oc.Track("om_gcm_enable", parameters, omniata.API_Type.ANALYZER );
			}
			else if(Application.platform == RuntimePlatform.IPhonePlayer){
				parameters.Add("om_device_token",devToken);
				oc.Track("om_apns_enable", parameters, omniata.API_Type.ANALYZER );
			}

		} 


		/// <summary>
		/// Not gated by the enabled flag, but it needs StaticInit first.
		/// </summary>
		public static void FlushStorage() 
		{
			oc.FlushStorage ();
		}
	}
}
