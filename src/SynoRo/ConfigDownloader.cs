/*
 * Downloads remote configuration through the omniata component's channels and writes each result
 * to a file under the configured directory, retrying until it succeeds. When the platform's
 * DownloadConfig flag is set, StaticInit caches the component and starts an endless loop. Each
 * pass fetches the general config, fetches the game config only when the config reports a newer
 * game version than the installed one, runs the discovery download, then waits the configured
 * number of hours. The discovery download is guarded by a named CoLock and its own next-update
 * time, and it reports its state through the two public flags. ContentDownloadHandler receives the
 * network callbacks and is polled by the download coroutines.
 */
using System.Collections;
using FENVEVEX;
using UnityEngine;
using System.Collections.Generic;
using omniata;

namespace SynoRo
{
	public static class ConfigDownloader
	{
		private const int contentWaitSeconds = 1;
		private const int retryWaitSeconds = 60;

		static string downloadDiscoveryContent;

		public static bool discoveryDownloadEnd = false;
		public static bool discoveryInstall = false;

		private static string DISCOVERYCONFIG = "DiscoveryConfig";

		/// <summary>
		/// Holds the time the class was first used, so a discovery download is already due on the
		/// first call after that moment.
		/// </summary>
		static System.DateTime nextDiscoveryConfigUpdateTime = System.DateTime.UtcNow ;
			 
		public static void StaticInit()
		{
			if( !Config.GetBool( Config.platformString, "DownloadConfig" ) )
				return;
			 
			// oc must be set before any download runs, because both download coroutines call
			// oc.Channel.
			oc = HYRoot.Instance.gameObject.GetComponent<OmniataComponent>();
			HYRoot.Instance.StartCoroutine( CheckOnlineConfig() );
		}

		/// <summary>
		/// Does nothing while the next update time lies ahead or another caller holds the lock, and
		/// the flags then keep their previous values. When downloading is disabled, both flags are
		/// set true at once.
		/// </summary>
		public static IEnumerator DownloadDiscoveryConfig()
		{
			if( Config.GetBool( Config.platformString, "DownloadConfig" ) )
			{
				if( nextDiscoveryConfigUpdateTime < System.DateTime.UtcNow )
				{
					yield return null;
					if( !CoLock.IsLocked( DISCOVERYCONFIG ) )
					{
						CoLock.GetLock( DISCOVERYCONFIG );
						discoveryDownloadEnd = false;
						discoveryInstall = false;
						yield return HYRoot.Instance.StartCoroutine( DownloadDiscoveryConfig( Config.GetInt( Config.platformString, "DiscoveryConfigChannel"), "/DiscoveryConfig") );
						// This line is reached only after the inner coroutine returns, and that
						// coroutine retries until it succeeds.
						nextDiscoveryConfigUpdateTime = System.DateTime.UtcNow.AddHours( Config.GetFloat( "Global", "DiscoveryConfigDownloadHours" ) );
						CoLock.ReleaseLock( DISCOVERYCONFIG );
					}
				}
			}
			else
			{
				discoveryDownloadEnd = true;
				discoveryInstall = true;
			}
		}

		#region Private Methods

		static OmniataComponent oc = null ;

		static IEnumerator CheckOnlineConfig()
		{
			while( true )
			{
				int channel = Config.GetInt( Config.platformString, "GeneralConfigChannel");

				yield return HYRoot.StartCo( DownloadConfig( channel, "/GeneralConfig") );

				int vmajorA		= PersistentData.InstalledGameMajor	;
				int vminorA		= PersistentData.InstalledGameMinor	;
				
				int vmajorB		= Config.GetInt( "Global", "GameMajor" );
				int vminorB		= Config.GetInt( "Global", "GameMinor" );

				// Example: installed 1.2 against config 1.3 has equal majors but a larger minor,
				// so the game config is downloaded and 1.3 is stored as installed.
				if( vmajorB > vmajorA || vminorB > vminorA )
				{
					channel = Config.GetInt( Config.platformString, "GameConfigChannel");
					yield return HYRoot.Instance.StartCoroutine( DownloadConfig( channel, "/GameConfig") );	
					PersistentData.InstalledGameMajor = vmajorB;
					PersistentData.InstalledGameMinor = vminorB;
					PersistentData.Save();
				}

				yield return HYRoot.Instance.StartCoroutine( DownloadDiscoveryConfig() );	
				
				System.DateTime nextUpdateTime = System.DateTime.UtcNow.AddHours( Config.GetFloat( "Global", "ConfigDownloadHours" ) );
				// Polls once a minute until the configured hours have passed, then the outer loop
				// starts the next pass.
				do{
					yield return new WaitForSeconds( 60f );
				}while( nextUpdateTime > System.DateTime.UtcNow );
			}
		}
		 
		/// <summary>
		/// Loops until a download succeeds and parses as a JSON table with a non-null "content"
		/// entry. It waits 60 seconds between failed tries and while the device is offline, and
		/// checks the handler once a second. The whole raw text, not only its content entry, is
		/// written to the directory, plus the filename, plus the app version.
		/// </summary>
		static IEnumerator DownloadConfig(int channel, string filename)
		{
			ContentDownloadHandler handler = new ContentDownloadHandler();

			do
			{	
				while( Application.internetReachability == NetworkReachability.NotReachable )
					yield return new WaitForSeconds( retryWaitSeconds );

				// Cleared before each request, so the poll below waits for this request's callback
				// and not an earlier one.
				handler.downloadEnd = false;
				oc.Channel( channel, handler );

				do
				{
					yield return new WaitForSeconds( contentWaitSeconds );	
				}while( !handler.downloadEnd );
				//interpret result
				if( handler.downloadOk )
				{
					Hashtable h = Json.jsonDecode( handler.downloadContent ) as Hashtable;
					// A successful transport result is turned into a failure if the text is not a
					// JSON object with content.
					handler.downloadOk = h != null && Json.lastDecodeSuccessful() && h[ "content" ]!=null;
				}

				if( !handler.downloadOk )
					yield return new WaitForSeconds( retryWaitSeconds );	
			}
			while( !handler.downloadOk );

			
			string path = Config.GetString( "Config", "Directory" ) + filename + UnityEngine.Application.version;
			FileSystem.WriteTextFile( path, handler.downloadContent);
			yield return new WaitForSeconds( contentWaitSeconds );
		}

		/// <summary>
		/// Uses the same retry loop as DownloadConfig. The loop exits only with downloadOk true, so
		/// both discovery flags are always set at the end.
		/// </summary>
		static IEnumerator DownloadDiscoveryConfig(int channel, string filename)
		{
			ContentDownloadHandler handler = new ContentDownloadHandler();			
			do
			{	
				while( Application.internetReachability == NetworkReachability.NotReachable )
					yield return new WaitForSeconds( retryWaitSeconds );

				handler.downloadEnd = false;
				oc.Channel( channel, handler );

				do
				{
					yield return new WaitForSeconds( contentWaitSeconds );	
				}while( !handler.downloadEnd );
				//interpret result
				if( handler.downloadOk )
				{
					Hashtable h = Json.jsonDecode( handler.downloadContent ) as Hashtable;
					handler.downloadOk = h != null && Json.lastDecodeSuccessful() && h[ "content" ]!=null;
				}

				if( !handler.downloadOk )
					yield return new WaitForSeconds( retryWaitSeconds );	
			}
			while( !handler.downloadOk );
			
			string path = Config.GetString( "Config", "Directory" ) + filename + UnityEngine.Application.version;
			FileSystem.WriteTextFile( path, handler.downloadContent);
			if( handler.downloadOk )
			{
				discoveryDownloadEnd = true;
				discoveryInstall = true;
			}
		}
		#endregion
		
	}
	 
	/// <summary>
	/// Filled in by the network callbacks and read by polling; downloadEnd is set after status and
	/// content.
	/// </summary>
	public class ContentDownloadHandler : NetworkResponseHandler
	{
		public bool downloadEnd = false;
		public bool downloadOk = false;
		public string downloadContent = null;

		/**
		 * Callback called when a request is successfully responded.
		 * @param content the content of the response.
		 */
		public void OnSuccess(string content, string url, int durationInMillis) 
		{
			SetDownloadResult( true, content );
		}

		/**
		   * Callback called when a request fails because of an error.
		   * @param message describes the error.
		   * @param responseCode code of the response if any. non-positive if the response was not received.
		   * @param url the url of the request.
		   * @param durationInMillis how long the request took.
		   */
		public void OnError(string message, int responseCode, string url, int durationInMillis)
		{
			SetDownloadResult( false, null );
		}

		private void SetDownloadResult( bool bOk, string content )
		{
			// A null or empty body counts as a failure even when the response succeeded.
			downloadOk = bOk && !string.IsNullOrEmpty( content );
			downloadContent = content;
			downloadEnd = true;
		}
	}
}
