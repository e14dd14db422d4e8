/*
 * Backend coroutines: UserUpdate sends the local online data under a named lock and stores the
 * returned GameData on success. SetFirstPurchase reports the uppercased prefix of a purchased
 * product id with the player and device ids.
 */
using System.Collections;

using FENVEVEX;
using UnityEngine;
using UnityEngine.UI;

using SynoRo;

namespace SynoRo
{
	public static class OnlineUpdate
	{
		const string USERUPDATE_LOCK = "USERUPDATE_LOCK";

		/// <summary>
		/// Sends the file with the current data from Influencers
		/// </summary>
		/// <returns>The update.</returns>
		public static IEnumerator UserUpdate()
		{
			// If the lock can't be taken, this call ends without contacting the backend.
			if (!CoLock.GetLock(USERUPDATE_LOCK))
				yield break;

			Hashtable vars = PersistentData.GetOnlineData();
			HYAsyncResult result = new HYAsyncResult();

			yield return HYRoot.StartCo(HYAmazonBackEnd.CallMethod("userupdate", vars, result));

			if (result.Success)
			{
				PersistentData.SetOnlineData(result.GetJSO("GameData"));
			}

			// The lock is released whether or not the call succeeded.
			CoLock.ReleaseLock(USERUPDATE_LOCK);
		}

		/// <summary>
		/// Sets the first purchase.
		/// </summary>
		/// <returns>The first purchase.</returns>
		/// <param name="productId">Product identifier.</param>
		public static IEnumerator SetFirstPurchase(string productId)
		{
			Hashtable vars = new Hashtable();
			HYAsyncResult result = new HYAsyncResult();

			// Example: a product id of abc_pack_1 sends ABC as FirstPurchase.
			string[] product = productId.Split(new char[] {'_'});
			string playerId = SynoRoRoot.PlayerID;        

			// UserId is sent empty when the player id is just the device id.
			vars["UserId"] = playerId.Equals(SystemInfo.deviceUniqueIdentifier) ? string.Empty : playerId;
			vars["DeviceId"] = SystemInfo.deviceUniqueIdentifier;
			vars["FirstPurchase"] = product[0].ToUpper();

			// The result is not checked after the call.
			yield return HYRoot.StartCo(HYAmazonBackEnd.CallMethod("setfirstpurchase", vars, result));
		}
	}
}
