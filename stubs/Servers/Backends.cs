// Stand-in for the methods of the game's own servers that the game calls, answered from what they
// receive in the shape the game reads ({"status":n, ...}: 1 is done, with the method's fields beside it;
// a negative status is refused, with the reason in "data"). The backend (api 100) takes the support
// chat's postMessageUser; the Amazon backend (api 101, x-api-key header required) keeps each player's
// game data (userupdate) and first purchase (setfirstpurchase, getfirstpurchase), always refuses a
// purchase validation (getpurchasevalidation) and always answers the licence/integrity check
// (safetynetvalidator) as not valid. Not the servers' code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SynoRo.Servers
{
	public sealed partial class BackendServer
	{
		public const int Done = 1;
		public const int Refused = -1;
		// getfirstpurchase for a player who has bought nothing.
		public const int NothingFound = 0;

		// Per player (UserId, or DeviceId when UserId is empty): the totals userupdate keeps, and the first purchase.
		readonly Dictionary<string, JsonObject> m_gameData = new Dictionary<string, JsonObject>();
		readonly Dictionary<string, string> m_firstPurchases = new Dictionary<string, string>();

		void Answer(Request request)
		{
			JsonObject answer = null;
			request.HttpStatus = 200;
			if (request.HttpMethod != "POST")
			{
				request.HttpStatus = 405;
			}
			else if (request.Parameters == null)
			{
				request.HttpStatus = 400;
			}
			else if (request.Service == "backend" && request.ApiVersion == "100")
			{
				if (request.Method == "postMessageUser")
				{
					answer = string.IsNullOrEmpty(Text(request.Parameters["message"])) ? Refuse("No message") : Answer(Done);
				}
			}
			else if (request.Service == "amazon" && request.ApiVersion == "101")
			{
				string apiKey;
				if (!request.Headers.TryGetValue("x-api-key", out apiKey) || apiKey == string.Empty)
				{
					request.HttpStatus = 403;
				}
				else
				{
					answer = AnswerAmazon(request.Method, request.Parameters);
				}
			}
			if (request.HttpStatus == 200 && answer == null)
			{
				request.HttpStatus = 404;
			}
			request.Response = answer != null ? answer.ToJsonString() : "{\"message\":\"" + Reason(request.HttpStatus) + "\"}";
		}

		JsonObject AnswerAmazon(string method, JsonObject parameters)
		{
			switch (method)
			{
				case "safetynetvalidator":
					return Answer(Done, "isValid", false);
				case "getpurchasevalidation":
					return Refuse("Purchase not valid");
			}
			string player = Text(parameters["UserId"]);
			if (string.IsNullOrEmpty(player))
			{
				player = Text(parameters["DeviceId"]);
			}
			lock (m_gameData)
			{
				switch (method)
				{
					case "userupdate":
						return string.IsNullOrEmpty(player) ? Refuse("No player") : Answer(Done, "GameData", UserUpdate(player, parameters));
					case "setfirstpurchase":
						string product = Text(parameters["FirstPurchase"]);
						if (string.IsNullOrEmpty(player) || string.IsNullOrEmpty(product))
						{
							return Refuse("No player or product");
						}
						m_firstPurchases.TryAdd(player, product);
						return Answer(Done);
					case "getfirstpurchase":
						string first;
						return player != null && m_firstPurchases.TryGetValue(player, out first) ? Answer(Done, "FirstPurchase", first) : Answer(NothingFound);
				}
			}
			return null;
		}

		// The sent coins and enemies killed are added to the totals, levels keep the highest, completed games stay completed,
		// items and themes played join the lists, and a game's themes configuration replaces the kept one.
		JsonObject UserUpdate(string player, JsonObject sent)
		{
			JsonObject data;
			if (!m_gameData.TryGetValue(player, out data))
			{
				data = new JsonObject { ["Coins"] = new JsonObject(), ["EnemiesKilled"] = 0, ["CurrentLevel"] = new JsonObject(), ["GamesCompleted"] = new JsonObject(), ["Items"] = new JsonArray(), ["ThemesPlayed"] = new JsonArray(), ["ThemesConfig"] = new JsonObject() };
				m_gameData[player] = data;
			}
			data["EnemiesKilled"] = Number(data["EnemiesKilled"]) + Number(sent["EnemiesKilled"]);
			foreach (KeyValuePair<string, JsonNode> game in Entries(sent["Coins"]))
			{
				data["Coins"][game.Key] = Number(data["Coins"][game.Key]) + Number(game.Value);
			}
			foreach (KeyValuePair<string, JsonNode> game in Entries(sent["CurrentLevel"]))
			{
				data["CurrentLevel"][game.Key] = Math.Max(Number(data["CurrentLevel"][game.Key]), Number(game.Value));
			}
			foreach (KeyValuePair<string, JsonNode> game in Entries(sent["GamesCompleted"]))
			{
				bool completed;
				data["GamesCompleted"][game.Key] = (data["GamesCompleted"][game.Key] != null && (bool)data["GamesCompleted"][game.Key]) || (game.Value is JsonValue && game.Value.AsValue().TryGetValue(out completed) && completed);
			}
			foreach (KeyValuePair<string, JsonNode> game in Entries(sent["ThemesConfig"]))
			{
				data["ThemesConfig"][game.Key] = game.Value?.DeepClone();
			}
			Join(data["Items"].AsArray(), sent["Items"]);
			Join(data["ThemesPlayed"].AsArray(), sent["ThemesPlayed"]);
			return (JsonObject)data.DeepClone();
		}

		static List<KeyValuePair<string, JsonNode>> Entries(JsonNode node)
		{
			return node is JsonObject ? new List<KeyValuePair<string, JsonNode>>(node.AsObject()) : new List<KeyValuePair<string, JsonNode>>();
		}

		static void Join(JsonArray kept, JsonNode sent)
		{
			if (sent is JsonArray)
			{
				foreach (JsonNode value in sent.AsArray())
				{
					if (!kept.Any(k => JsonNode.DeepEquals(k, value)))
					{
						kept.Add(value?.DeepClone());
					}
				}
			}
		}

		// A string value, or null.
		static string Text(JsonNode node)
		{
			string value;
			return node is JsonValue && node.AsValue().TryGetValue(out value) ? value : null;
		}

		static double Number(JsonNode node)
		{
			double value;
			return node is JsonValue && node.AsValue().TryGetValue(out value) ? value : 0;
		}

		static JsonObject Answer(int status, string key = null, JsonNode value = null)
		{
			JsonObject answer = new JsonObject { ["status"] = status };
			if (key != null)
			{
				answer[key] = value;
			}
			return answer;
		}

		static JsonObject Refuse(string reason)
		{
			return new JsonObject { ["status"] = Refused, ["data"] = reason };
		}
	}
}
