// Stand-in for the omniata Unity SDK's OmniataComponent and the analytics server behind it: tracked
// events are kept in Tracked; a channel answers with the file <channel id>.json of the folder
// ChannelFolder names, and fails when there is none.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace omniata
{
	public class OmniataComponent : MonoBehaviour
	{
		public static string ChannelFolder;

		public string ApiKey;
		public string UserId;
		public readonly List<KeyValuePair<string, Dictionary<string, string>>> Tracked = new List<KeyValuePair<string, Dictionary<string, string>>>();

		// The stand-in server takes any key and user.
		public void Initialize(string apiKey, string userId)
		{
			ApiKey = apiKey;
			UserId = userId;
		}

		public void Track(string eventType, Dictionary<string, string> parameters, API_Type type)
		{
			Tracked.Add(new KeyValuePair<string, Dictionary<string, string>>(eventType, new Dictionary<string, string>(parameters)));
		}

		public void TrackLoad(Dictionary<string, string> parameters)
		{
			Track("om_load", parameters, API_Type.ANALYZER);
		}

		public void TrackRevenue(decimal total, string currencyCode, Dictionary<string, string> parameters)
		{
			var revenue = new Dictionary<string, string>(parameters);
			revenue["total"] = total.ToString(System.Globalization.CultureInfo.InvariantCulture);
			revenue["currency_code"] = currencyCode;
			Track("om_revenue", revenue, API_Type.ANALYZER);
		}

		// Events reach the stand-in server as they are tracked, so nothing is stored to flush.
		public void FlushStorage()
		{
		}

		public void Channel(int channelId, NetworkResponseHandler handler)
		{
			string path = ChannelFolder == null ? null : Path.Combine(ChannelFolder, channelId + ".json");
			if (path != null && File.Exists(path))
			{
				handler.OnSuccess(File.ReadAllText(path), path, 0);
			}
			else
			{
				handler.OnError("no content for channel " + channelId, 404, path, 0);
			}
		}
	}
}
