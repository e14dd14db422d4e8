/*
 * Opens the URL stored under the RateUrl key for Config.platformString.
 */
using UnityEngine;
using SynoRo;

namespace FENVEVEX
{
    public static class Rate
    {
        public static void RateUs()
        {
			string url = Config.GetString(Config.platformString, "RateUrl");
            Application.OpenURL(url);
        }
    }
}
