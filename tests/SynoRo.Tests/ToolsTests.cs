// Tools that an editor tool calls: the asset-bundle footer, and the FTP helper against a real FTP server
// (Debian's python3-pyftpdlib) that the fixture starts on 127.0.0.1 and stops.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SynoRo.ABEditor;
using UnityEngine;
using Xunit;

namespace SynoRo.Tests
{
	/// <summary>
	/// Class fixture shared by every test in ToolsTests: the constructor builds a file tree under a
	/// fresh temporary root and serves it over FTP, and Dispose stops the server and deletes the
	/// tree.
	/// </summary>
	public sealed class FtpServer : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits with no hyphens, so each fixture gets its own folder
		/// and runs never share files.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "synoro-ftp-" + Guid.NewGuid().ToString("N"));
		public readonly string Url;
		readonly Process m_process;

		public FtpServer()
		{
			// The tree the tests expect: a nested folder (world1), a folder the tree download
			// excludes (Editor), a hidden file, and a file name with a space.
			Directory.CreateDirectory(Root + "/bundles/world1");
			Directory.CreateDirectory(Root + "/bundles/Editor");
			File.WriteAllText(Root + "/readme.txt", "bundles v7\n");
			File.WriteAllText(Root + "/escaped", "outside");
			// The bytes include 0 and 255, so a download that went through text decoding would
			// change them; the download test compares them exactly.
			File.WriteAllBytes(Root + "/bundles/main.bundle", new byte[] { 1, 2, 3, 0, 255 });
			File.WriteAllText(Root + "/bundles/.DS_Store", "finder");
			File.WriteAllText(Root + "/bundles/world1/theme 01.bundle", "theme");
			File.WriteAllText(Root + "/bundles/Editor/tool.txt", "editor only");
			// Listed as "evil -> ../../../escaped": a name that resolves above the folder it is downloaded into.
			File.CreateSymbolicLink(Root + "/bundles/evil", "../../../escaped");

			// Binding port 0 lets the system pick a free port, and stopping the listener frees it
			// for the server to take.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "ftp://127.0.0.1:" + port;
			// exec replaces the shell with python, so Kill in Dispose ends the server itself and
			// not just the shell. The login "tool" with password "secret" is the one the tests
			// use; any other password is refused with code 530.
			m_process = Process.Start("/bin/sh", "-c \"exec /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p " + port + " -d " + Root + " -u tool -P secret >/dev/null 2>&1\"");
			// Polls up to 100 times; the Sleep sits in the loop's step clause, so it runs only
			// after a failed attempt, about ten seconds in all.
			for (int i = 0; i < 100; i++, Thread.Sleep(100))
			{
				try
				{
					// A successful connect means the server is listening; the probe connection is
					// closed at once.
					new TcpClient("127.0.0.1", port).Dispose();
					return;
				}
				catch (SocketException)
				{
				}
			}
			// Reached only when all 100 connection attempts failed.
			throw new InvalidOperationException("FTP server did not start (is python3-pyftpdlib installed?)");
		}

		public void Dispose()
		{
			// Waiting for the exit before deleting means the server no longer holds the folder
			// when it is removed.
			m_process.Kill();
			m_process.WaitForExit();
			Directory.Delete(Root, true);
		}
	}

	/// <summary>
	/// The fixture's constructor runs once for the class, and xUnit hands the same instance to each
	/// test's constructor.
	/// </summary>
	public class ToolsTests : GameTest, IClassFixture<FtpServer>
	{
		readonly FtpServer m_server;

		public ToolsTests(FtpServer server)
		{
			m_server = server;
		}

		/// <summary>
		/// Overwrites main.bundle in the persistent data folder on each call and returns its path.
		/// </summary>
		string Bundle(params byte[] content)
		{
			string path = Path.Combine(Application.persistentDataPath, "main.bundle");
			File.WriteAllBytes(path, content);
			return path;
		}

		[Fact]
		public void BundleFooterIsAppendedAndReadBack()
		{
			string path = Path.Combine(Application.persistentDataPath, "scenes.bundle");
			Player.WriteAssetBundle(path, new Dictionary<string, byte[]> { { "CommonDatabase", new byte[] { 123, 125 } } });
			byte[] bundle = File.ReadAllBytes(path);

			// The footer adds 12 bytes after the bundle and leaves the bundle's own bytes
			// unchanged, as the next two checks show.
			AssetBundleHeader.AddCrcToBundle(path, 0xCAFEF00Du, "1.4", 7, "42");

			byte[] withFooter = File.ReadAllBytes(path);
			Assert.Equal(bundle.Length + 12, withFooter.Length);
			Assert.Equal(bundle, withFooter.Take(bundle.Length));
			string version;
			uint revision;
			// The version comes back as major.minor from the string plus the number as a third
			// part, e.g. "1.4" with 7 gives "1.4.7"; the revision string "42" comes back as the
			// number 42.
			Assert.Equal(0xCAFEF00Du, AssetBundleHeader.ReadCrcFromFooter(path, out version, out revision));
			Assert.Equal("1.4.7", version);
			Assert.Equal(42u, revision);
			Assert.Equal(42u, AssetBundleHeader.ReadRevisionFromFooter(path));

			// A second footer is read instead of the first; two-digit parts keep their digits.
			AssetBundleHeader.AddCrcToBundle(path, 0xFFFFFFFFu, "12.34", 56, "4000000000");
			// 0xFFFFFFFF and 4000000000 are above int's range, so the CRC and the revision keep
			// the full unsigned 32-bit range.
			Assert.Equal(0xFFFFFFFFu, AssetBundleHeader.ReadCrcFromFooter(path, out version, out revision));
			Assert.Equal("12.34.56", version);
			Assert.Equal(4000000000u, revision);

			// A major version of zero packs to fewer digits.
			AssetBundleHeader.AddCrcToBundle(path, 1u, "0.12", 3, "1");
			AssetBundleHeader.ReadCrcFromFooter(path, out version, out revision);
			Assert.Equal("0.12.3", version);
			AssetBundleHeader.AddCrcToBundle(path, 1u, "0.9", 3, "1");
			AssetBundleHeader.ReadCrcFromFooter(path, out version, out revision);
			Assert.Equal("0.9.3", version);
		}

		[Fact]
		public void FileTooShortForAFooterIsRefused()
		{
			// Eleven bytes is one short of the 12-byte footer, and both readers throw rather than
			// read past the start.
			string path = Bundle(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11);
			string version;
			uint revision;

			Assert.Throws<ArgumentOutOfRangeException>(() => AssetBundleHeader.ReadCrcFromFooter(path, out version, out revision));
			Assert.Throws<ArgumentOutOfRangeException>(() => AssetBundleHeader.ReadRevisionFromFooter(Bundle(1, 2, 3)));
		}

		[Fact]
		public void FtpDownloadsFilesAndListsADirectory()
		{
			FtpHelper ftp = new FtpHelper(m_server.Url, "tool", "secret");
			string local = Path.Combine(Application.persistentDataPath, "readme.txt");

			// With one argument DownloadFile returns the file's text; with a local path it writes
			// the bytes there instead.
			Assert.Equal("bundles v7\n", ftp.DownloadFile("readme.txt"));
			ftp.DownloadFile("bundles/main.bundle", local);
			Assert.Equal(new byte[] { 1, 2, 3, 0, 255 }, File.ReadAllBytes(local));

			// The simple listing comes in name order with one empty entry at the end.
			Assert.Equal(new[] { ".DS_Store", "Editor", "evil", "main.bundle", "world1", "" }, ftp.DirectoryListSimple("bundles/"));
			string[] details = ftp.DirectoryListDetailed("bundles/");
			Assert.Equal(6, details.Length);
			// Detailed lines are in the Unix "ls -l" form: directories start with "d", and
			// main.bundle shows a link count of 1 and a size of 5.
			Assert.StartsWith("d", details.Single(d => d.EndsWith(" world1")));
			Assert.Matches(@"^-\S+\s+1\s+\S+\s+\S+\s+5 .* main\.bundle$", details.Single(d => d.Contains("main.bundle")));
		}

		[Fact]
		public void FtpDownloadsADirectoryTreeWithoutExcludedOrEscapingEntries()
		{
			FtpHelper ftp = new FtpHelper(m_server.Url, "tool", "secret");
			string local = Path.Combine(Application.persistentDataPath, "out");
			Directory.CreateDirectory(local);

			// Only main.bundle and world1/theme 01.bundle arrive: the hidden file, the excluded
			// Editor folder and the link entry are all left out, and the space in the name
			// survives.
			ftp.DownloadDirectory("bundles/", local, new[] { "Editor" });

			string[] files = Directory.GetFiles(local, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(local, f)).OrderBy(f => f).ToArray();
			Assert.Equal(new[] { "main.bundle", Path.Combine("world1", "theme 01.bundle") }, files);
			Assert.Equal("theme", File.ReadAllText(Path.Combine(local, "world1", "theme 01.bundle")));
			// Nothing was written where the link's target would resolve, and the skip is logged
			// with the whole listed name.
			Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "escaped")));
			Assert.Contains(Player.Logs, l => l.message == "Skipping entry=evil -> ../../../escaped");
		}

		[Fact]
		public void FtpGivesNothingForAWrongPasswordOrAMissingFile()
		{
			FtpHelper wrong = new FtpHelper(m_server.Url, "tool", "guess");
			FtpHelper ftp = new FtpHelper(m_server.Url, "tool", "secret");
			string local = Path.Combine(Application.persistentDataPath, "missing.bundle");

			// With the wrong password DownloadFile gives null and the simple listing gives a
			// single empty entry.
			Assert.Null(wrong.DownloadFile("readme.txt"));
			Assert.Equal(new[] { "" }, wrong.DirectoryListSimple("bundles/"));
			Assert.Null(ftp.DownloadFile("bundles/missing.bundle"));
			// A missing remote file creates no local file; the logs carry the FTP reply codes 530
			// (not logged in) and 550 (file unavailable).
			ftp.DownloadFile("bundles/missing.bundle", local);

			Assert.False(File.Exists(local));
			Assert.Contains(Player.Logs, l => l.message.Contains("(530)"));
			Assert.Contains(Player.Logs, l => l.message.Contains("(550)"));
		}
	}
}
