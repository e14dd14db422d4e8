using UnityEngine;
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;

namespace SynoRo.ABEditor
{	

	/// <summary>
	/// Helper to download files and directories from an FTP server.
	/// 
	/// Please contact any member of the Core Team with concerns.
	/// </summary>
	public class FtpHelper
	{
		// Ftp server host
		string host;

		// Username and password for connecting to Ftp server
		string user;
		string pass;

		// FTP request and response objects for makin request and 
		// getting response to communicate with server
		FtpWebRequest ftpRequest;
		FtpWebResponse ftpResponse;

		// Stream object which will be uses when performing 
		// operations
		Stream ftpStream;

		// Buffer for the stream, 2 kB
		int bufferSize = 2048;

		public FtpHelper(string hostIP, string userName, string password)
		{
			host = hostIP;
			user = userName;
			pass = password;
		}

		/// <summary>
		/// Download a file and return its content as text
		/// </summary>
		public string DownloadFile(string remoteFile)
		{
			string content = null;

			try 
			{
				// Get the object used to communicate with the server.
				ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + remoteFile);
				ftpRequest.Credentials = new NetworkCredential (user, pass);
				ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;

				// Download the file.
				ftpResponse = (FtpWebResponse)ftpRequest.GetResponse ();
				Stream responseStream = ftpResponse.GetResponseStream ();
				StreamReader sr = new StreamReader (responseStream);
				content = sr.ReadToEnd ();

                sr.Close();
                sr.Dispose();
                ftpResponse.Close();

                ftpRequest = null;

			} 
			catch (Exception e) 
			{
				UnityEngine.Debug.Log("FTP Exception " + e);
				content = null;
			}

			return content;
		}

		/// <summary>
		///  Download a file to the given local path
		/// </summary>
		public void DownloadFile(string remoteFile, string localFile) 
		{
			try 
			{
				// Get the object used to communicate with the server.
				ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + remoteFile);
				ftpRequest.Credentials = new NetworkCredential (user, pass);
				ftpRequest.UseBinary = true;
				ftpRequest.UsePassive = true;
				ftpRequest.KeepAlive = true;
				ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;

				// Get the contents of the file and store it locally
				ftpResponse = (FtpWebResponse)ftpRequest.GetResponse ();
				ftpStream = ftpResponse.GetResponseStream ();

				FileStream localFileStream = new FileStream (localFile, FileMode.Create);
				byte[] byteBuffer = new byte[bufferSize];
				// Copies in bufferSize chunks until Read returns 0, the end of the stream.
				int bytesRead;

				try 
				{
					bytesRead = ftpStream.Read (byteBuffer, 0, bufferSize);
					while (bytesRead > 0) 
					{
						localFileStream.Write (byteBuffer, 0, bytesRead);
						bytesRead = ftpStream.Read (byteBuffer, 0, bufferSize);
					}
				} 
				catch (Exception ex) 
				{
				    UnityEngine.Debug.Log (ex.ToString ());
				}

				localFileStream.Close();
				ftpStream.Close();
				ftpResponse.Close();

				ftpRequest = null;

			} 
			catch (Exception ex) 
			{
			    UnityEngine.Debug.Log (ex.ToString ());
			}
		}

		/// <summary>
		/// List the names in a directory, without details
		/// </summary>
		public string[] DirectoryListSimple(string directory)
		{
			try 
			{
				// Get the object used to communicate with the server.
				ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + directory);
				ftpRequest.Credentials = new NetworkCredential (user, pass);
				ftpRequest.UseBinary = true;
				ftpRequest.UsePassive = true;
				ftpRequest.KeepAlive = true;
				ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;

				ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();

				ftpStream = ftpResponse.GetResponseStream();
				StreamReader reader = new StreamReader(ftpStream);
				string directoryRaw = null;

				try 
				{
					while (reader.Peek() != -1) 
					{
						// Lines are joined with '|' and split later; names holding '|' would split
						// wrongly. The trailing '|' leaves an empty last entry.
						directoryRaw +=  reader.ReadLine() + "|";
					}
				} 
				catch (Exception ex) 
				{
				    UnityEngine.Debug.Log (ex.ToString ());
				}

				reader.Close ();
				ftpStream.Close ();
				ftpResponse.Close ();
				ftpRequest = null;

				try 
				{
					// An empty listing leaves directoryRaw null, so Split throws and the method
					// returns a single empty string.
					string[] directoryList = directoryRaw.Split("|".ToCharArray());
					return directoryList;
				}
				catch (Exception ex) 
				{
				    UnityEngine.Debug.Log (ex.ToString ());
				}
			}
			catch (Exception ex) 
			{
			    UnityEngine.Debug.Log (ex.ToString());
			}
			
			return new string[] { ""};
		}

		/// <summary>
		///  Download the list of files in the FTP
		/// </summary>
		public string[] DirectoryListDetailed(string directory)
		{
			try 
			{
				// Get the object used to communicate with the server.
				ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + directory);
				ftpRequest.Credentials = new NetworkCredential (user, pass);
				ftpRequest.UseBinary = true;
				ftpRequest.UsePassive = true;
				ftpRequest.KeepAlive = true;
				ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

				ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();

				ftpStream = ftpResponse.GetResponseStream();
				StreamReader reader = new StreamReader(ftpStream);
				string directoryRaw = null;

				try 
				{
					while (reader.Peek() != -1) 
					{
						directoryRaw +=  reader.ReadLine() + "|";
					}
				} 
				catch (Exception ex) 
				{
				    UnityEngine.Debug.Log (ex.ToString ());
				}

				reader.Close ();
				ftpStream.Close ();
				ftpResponse.Close ();
				ftpRequest = null;

				try 
				{
					string[] directoryList = directoryRaw.Split("|".ToCharArray());
					return directoryList;
				}
				catch (Exception ex) 
				{
				    UnityEngine.Debug.Log (ex.ToString ());
				}
			}
			catch (Exception ex) 
			{
			    UnityEngine.Debug.Log (ex.ToString());
			}

			return new string[] { ""};
		}

		/// <summary>
		/// Downloads a directory.
		/// </summary>
		/// <param name="remoteDir">Remote dir.</param>
		/// <param name="localDir">Local dir.</param>
		/// <param name="excludedDirNames">Excluded dir names.</param>
		public void DownloadDirectory(string remoteDir, string localDir, string[] excludedDirNames = null)
		{
			string[] entries = DirectoryListDetailed(remoteDir);
			List<String> excludedDirIndex = null;

			if (excludedDirNames != null)
			{
				excludedDirIndex = new List<string>(excludedDirNames);
			}

			foreach (string entry in entries) 
			{
				//split by any number of whitespace character
				string[] splitParts = entry.Split(new char[]{' '}, 9, StringSplitOptions.RemoveEmptyEntries);

				if(splitParts.Length < 9)
				{
					continue;
				}

				string name = splitParts[8];
				string permissions = splitParts[0];
				string localFilePath = Path.Combine(localDir, name);
				// remoteDir must end with '/', as the recursive call ensures.
				string remoteFilePath = remoteDir + name;

				// Skips names such as ".." or ones with separators that would resolve outside
				// localDir.
				if (!IsInsideDirectory(localDir, localFilePath))
				{
					UnityEngine.Debug.Log ("Skipping entry=" + name);
					continue;
				}

				//its a diretory
				if (permissions[0] == 'd')
				{
					// Excluded Root
					if (excludedDirIndex != null && excludedDirIndex.Contains(name))
					{
						UnityEngine.Debug.Log ("Excluding dir=" + name);
					}	
					else
					{
						// condition handle for apk and ipa file
						if (name.EndsWith (".apk") || name.EndsWith (".ipa")) {
							UnityEngine.Debug.Log ("------->Its a APK/IPA");
							DownloadFile (remoteFilePath, localFilePath);
						} else {
							if (!Directory.Exists (localFilePath)) {
								Directory.CreateDirectory (localFilePath);
							}
							DownloadDirectory (remoteFilePath + "/", localFilePath, excludedDirNames);
						}
					}
				}
				//it's a file
				else
				{
					// Matches anywhere in the line, not only the name.
					if(entry.Contains(".DS_Store")){
						continue;
					}
					DownloadFile(remoteFilePath, localFilePath);
				}
			}

		}

		private static bool IsInsideDirectory(string baseDir, string path)
		{
			string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
			// Trailing separator stops "/a/bc" from counting as inside "/a/b".
			if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				fullBase += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
			return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
		}
	}
}
