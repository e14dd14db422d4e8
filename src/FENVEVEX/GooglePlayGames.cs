/*
 * Implements ranking login, score submission and leaderboard display on the Google Play Games
 * plugin, whose namespace is reached through global:: because this class shares its name. Login
 * marks the state as logging in and then authenticates. The authentication callback sets
 * LoginStatus, rankingType and userId, then calls OnLoginEnd with the outcome. Score and
 * leaderboard calls do nothing unless the local user is authenticated.
 */
namespace FENVEVEX {
	using System;
	using global::GooglePlayGames;
	using UnityEngine;
	using UnityEngine.SocialPlatforms;
	using UnityEngine.SocialPlatforms.GameCenter;

	public class GooglePlayGames : IRanking {
		public const string package_name = "com.heyougames.uandco";
		public const string leaderboardId = "YOUR_LEADERBOARD_ID";
		private static Action<bool> loginCallback;

		public GooglePlayGames() {
		}

		public override void Login() {
			rankingType = "ANDROID_OFF";
			LoginStatus = loginStatus.LOGGING_IN;
			Authenticate();
		}

		public override void SendScore(long score) {
			if(Social.localUser.authenticated) {	
				// The report result is ignored; a failed submission is neither retried nor
				// reported.
				PlayGamesPlatform.Instance.ReportScore(
					score,
					leaderboardId,
					(bool success) => {
					});
			}
		}

		public override void ShowLeaderBoard() {
			if(Social.localUser.authenticated) {
				PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardId);
			}
		}

		private void Authenticate() {
			// recommended for debugging:
			PlayGamesPlatform.DebugLogEnabled = true;
			// Activate the Google Play Games platform
			PlayGamesPlatform.Activate();
			// Authenticate
			Social.localUser.Authenticate((bool success) => {
    			// handle success or failure
    			if(success) {
    				LoginStatus = loginStatus.LOGGED_IN;
    				rankingType = "ANDROID_ON";
    				userId = Social.localUser.id;
    			} else {
    				LoginStatus = loginStatus.NOT_LOGGED;
    				rankingType = "ANDROID_OFF";
    			}
    			// OnLoginEnd runs for both outcomes, after the state fields are updated, so
    			// handlers see the final status.
    			OnLoginEnd(success);
			});
		}
	}
}
