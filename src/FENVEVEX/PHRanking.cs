/*
 * Ranking backend that never logs in. Login sets NOT_LOGGED and PC_OFF immediately without calling
 * OnLoginEnd, and scores and leaderboard requests are ignored.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.Assertions;

/**
 * Ranking Platform Handler
 */
namespace FENVEVEX
{
    public class PHRanking : IRanking
    {
        public PHRanking() : base() { }

        public override void Login()
        {
            LoginStatus = IRanking.loginStatus.NOT_LOGGED;
            rankingType = "PC_OFF";
        }

        public override void SendScore(long score)
        {
        }

        public override void ShowLeaderBoard()
        {
        }
    }
}
