/*
 * Ranking backend for Game Center. Login marks the state as logging in and starts authentication.
 * The authentication callback sets LoginStatus, userId and rankingType and then calls OnLoginEnd.
 * SendScore and ShowLeaderBoard do nothing until the local user is authenticated, and both use the
 * single leaderboard named in leaderBoardId.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

namespace FENVEVEX
{
	/**
    * GameCenter Platform
    */
	public class GameCenter : IRanking
	{
		private string leaderBoardId = "global";
		private GameCenterPlatform gC = new GameCenterPlatform();

		public GameCenter() : base() { }

		public override void Login()
		{
			// Stays iOS_OFF until the authentication callback reports success.
			rankingType = "iOS_OFF";
			LoginStatus = IRanking.loginStatus.LOGGING_IN;
			Authenticate();
		}

		public override void SendScore(long score)
		{
			if (gC.localUser.authenticated)
			{
				gC.ReportScore(score, leaderBoardId, ScoreSubmitted);
			}
		}

		public override void ShowLeaderBoard()
		{
			if (gC.localUser.authenticated)
			{
				ShowLeaderBoardUI(leaderBoardId);
			}
		}

		private void Authenticate()
		{
			gC.localUser.Authenticate((bool success) =>
			{
				if (success)
				{
					LoginStatus = IRanking.loginStatus.LOGGED_IN;
					userId = gC.localUser.id;
					rankingType = "iOS_ON";
				}
				else
				{
					LoginStatus = IRanking.loginStatus.NOT_LOGGED;
					rankingType = "iOS_OFF";
				}
				// Called after the status fields are set, so OnLoginEnd handlers see the final
				// login state and, on success, the user id.
				OnLoginEnd(success);
			});
		}

		private void ShowLeaderBoardUI(string leaderBoard)
		{
			GameCenterPlatform.ShowLeaderboardUI(leaderBoardId, TimeScope.AllTime);
		}

		private void ScoreSubmitted(bool success)
		{
		}
	}
}
