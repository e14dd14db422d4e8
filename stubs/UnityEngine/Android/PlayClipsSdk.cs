// Stand-in for the PlayClips media SDK's Android class com.playclips.sdk.SDK and the objects it gives back, for the members
// PlayclipsSdkWrapper calls (not the SDK's code). Its content server is a local folder that the host names (Player.SetPlayClipsContentFolder);
// without one, or without network, a load of anything not yet on the device ends with errors.
//
// Content folder (the server), one folder a channel:
//   <contentFolder>/<channel>/media.txt            one line a media: mediaId|group1,group2|tag1,tag2 (groups or tags may be empty)
//   <contentFolder>/<channel>/<mediaId>/<file>     the media's one file, any name (e.g. clip.mp4)
// A load copies its medias into the same layout under Application.persistentDataPath/playclips/<channel>/ (whose media.txt lists the
// medias on the device) and completes on a later frame, once the server's delay (Player.SetPlayClipsServerDelay) has passed; paths given
// back are the full paths of the copied files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	[JavaClass("com.playclips.sdk.SDK")]
	internal sealed class PlayClipsSdk
	{
		const string Pending = "PENDING";
		const string Downloaded = "DOWNLOADED";
		const string Error = "ERROR";
		const string PreviouslyDownloaded = "PREVIOUSLY_DOWNLOADED";

		internal static string s_contentFolder;
		internal static double s_delay;
		internal static readonly List<string> s_events = new List<string>();
		static PlayClipsSdk s_instance = new PlayClipsSdk();

		readonly List<PlayClipsLoad> m_loads = new List<PlayClipsLoad>();

		static PlayClipsSdk()
		{
			Player.OnReset += () =>
			{
				s_contentFolder = null;
				s_delay = 0;
				s_events.Clear();
				s_instance = new PlayClipsSdk();
			};
		}

		sealed class Media
		{
			public readonly string Id;
			public readonly string[] Groups;
			public readonly string[] Tags;
			public readonly string Line;

			public Media(string line)
			{
				string[] fields = line.Split('|');
				Id = fields[0];
				Groups = fields[1].Split(',', StringSplitOptions.RemoveEmptyEntries);
				Tags = fields[2].Split(',', StringSplitOptions.RemoveEmptyEntries);
				Line = line;
			}
		}

		public static PlayClipsSdk getInstance()
		{
			return s_instance;
		}

		public void InitWithContext(UnityPlayerActivity activity, PlayClipsEnvironment environment)
		{
		}

		public void sendInstall(PlayClipsInstall installEvent)
		{
			s_events.Add(installEvent.m_data);
		}

		public void sendActivation(PlayClipsActivation activationEvent)
		{
			s_events.Add(activationEvent.m_data);
		}

		public void sendSession(PlayClipsSession sessionEvent)
		{
			s_events.Add(sessionEvent.m_data);
		}

		public PlayClipsLoad load(PlayClipsRequestInfo request, PlayClipsLoadCondition condition, string[] medias)
		{
			return Start(new PlayClipsLoad(m_loads.Count + 1, request.m_channel, medias, null));
		}

		public PlayClipsLoad loadByGroups(PlayClipsRequestInfo request, PlayClipsLoadCondition condition, string[] groups)
		{
			return Start(new PlayClipsLoad(m_loads.Count + 1, request.m_channel, null, groups));
		}

		public void pause(string loadId)
		{
			Find(loadId).m_paused = true;
		}

		public void resume(string loadId)
		{
			PlayClipsLoad load = Find(loadId);
			load.m_paused = false;
			load.m_frame = Time.s_FrameCount;
		}

		public void cancel(string loadId)
		{
			PlayClipsLoad load = Find(loadId);
			if (!load.m_complete)
			{
				foreach (string media in load.m_medias ?? new string[0])
				{
					load.m_status[media] = Error;
				}
				load.m_errors = true;
				load.m_complete = true;
			}
		}

		public bool isComplete(string loadId)
		{
			return Find(loadId).m_complete;
		}

		public bool hasErrors(string loadId)
		{
			return Find(loadId).m_errors;
		}

		// mediaId:STATUS|mediaId:STATUS...
		public string getDownloadStatusString(string loadId)
		{
			PlayClipsLoad load = Find(loadId);
			if (!load.m_complete)
			{
				return string.Join("|", (load.m_medias ?? new string[0]).Select(media => media + ":" + Pending));
			}
			return string.Join("|", load.m_status.Select(status => status.Key + ":" + status.Value));
		}

		// The medias on the device, by id.
		public PlayClipsPathMap getPath(PlayClipsRequestInfo request, string[] medias)
		{
			Advance();
			PlayClipsPathMap map = new PlayClipsPathMap();
			foreach (string media in medias)
			{
				string file = FileOf(Path.Combine(LocalFolder(request.m_channel), media));
				if (file != null)
				{
					map.m_paths[media] = file;
				}
			}
			return map;
		}

		// The medias on the device that have every mandatory tag, are in one of the groups (any group if none is given) and are not
		// blacklisted, as mediaId:path|mediaId:path...; with ranking, the best first by the summed weights of the optional tags they have.
		// Tags come as tag#&weight¬/tag#&weight¬/...
		public string getPathByTagsString(PlayClipsRequestInfo request, string mandatory, string optional, string[] blacklist, string[] groups, bool ranking)
		{
			Advance();
			string folder = LocalFolder(request.m_channel);
			Dictionary<string, int> required = Weights(mandatory);
			Dictionary<string, int> wished = Weights(optional);
			IEnumerable<Media> found = (ReadList(folder) ?? new List<Media>()).Where(media =>
				required.Keys.All(media.Tags.Contains) && !blacklist.Contains(media.Id) && (groups.Length == 0 || groups.Any(media.Groups.Contains))
				&& FileOf(Path.Combine(folder, media.Id)) != null);
			if (ranking)
			{
				found = found.OrderByDescending(media => wished.Where(tag => media.Tags.Contains(tag.Key)).Sum(tag => tag.Value));
			}
			return string.Join("|", found.Select(media => media.Id + ":" + FileOf(Path.Combine(folder, media.Id))));
		}

		// Deletes medias from the device (all those given, or the whole channel): every one, or the old ones, which the server no longer lists.
		public void clean(PlayClipsRequestInfo request, string[] medias, PlayClipsCleanType cleanType)
		{
			Advance();
			string folder = LocalFolder(request.m_channel);
			List<Media> local = ReadList(folder);
			List<Media> server = ServerList(request.m_channel);
			if (local == null || (cleanType == PlayClipsCleanType.Old && server == null))
			{
				return;
			}
			foreach (Media media in local.ToArray())
			{
				if ((medias == null || medias.Contains(media.Id)) && (cleanType == PlayClipsCleanType.All || !server.Exists(listed => listed.Id == media.Id)))
				{
					string mediaFolder = Path.Combine(folder, media.Id);
					if (Directory.Exists(mediaFolder))
					{
						Directory.Delete(mediaFolder, true);
					}
					local.Remove(media);
				}
			}
			WriteList(folder, local);
		}

		PlayClipsLoad Start(PlayClipsLoad load)
		{
			Advance();
			load.m_frame = Time.s_FrameCount;
			load.m_time = Time.s_Time + s_delay;
			m_loads.Add(load);
			return load;
		}

		PlayClipsLoad Find(string loadId)
		{
			Advance();
			return m_loads.First(load => load.m_id == loadId);
		}

		// Loads started on an earlier frame, not paused and past the server's delay have finished by now.
		void Advance()
		{
			foreach (PlayClipsLoad load in m_loads)
			{
				if (!load.m_complete && !load.m_paused && load.m_frame < Time.s_FrameCount && load.m_time <= Time.s_Time)
				{
					Complete(load);
				}
			}
		}

		void Complete(PlayClipsLoad load)
		{
			string folder = LocalFolder(load.m_channel);
			List<Media> local = ReadList(folder) ?? new List<Media>();
			List<Media> server = ServerList(load.m_channel);
			List<Media> known = server ?? local;
			List<string> ids = new List<string>();
			if (load.m_medias != null)
			{
				ids.AddRange(load.m_medias);
			}
			else
			{
				foreach (string group in load.m_groups)
				{
					List<Media> members = known.FindAll(media => media.Groups.Contains(group));
					load.m_errors |= members.Count == 0;
					foreach (Media media in members)
					{
						if (!ids.Contains(media.Id))
						{
							ids.Add(media.Id);
						}
					}
				}
			}
			foreach (string id in ids)
			{
				Media media = known.Find(listed => listed.Id == id);
				string status = media == null ? Error : server == null ? PreviouslyDownloaded : Fetch(media, load.m_channel, local);
				load.m_status[id] = status;
				load.m_errors |= status == Error;
			}
			if (server != null)
			{
				WriteList(folder, local);
			}
			load.m_complete = true;
		}

		// Copies a media from the server unless the device has it already, and lists it on the device.
		static string Fetch(Media media, string channel, List<Media> local)
		{
			string source = FileOf(Path.Combine(s_contentFolder, channel, media.Id));
			if (source == null)
			{
				return Error;
			}
			int index = local.FindIndex(listed => listed.Id == media.Id);
			if (index < 0)
			{
				local.Add(media);
			}
			else
			{
				local[index] = media;
			}
			string folder = Path.Combine(LocalFolder(channel), media.Id);
			string copy = Path.Combine(folder, Path.GetFileName(source));
			if (FileOf(folder) == copy && new FileInfo(copy).Length == new FileInfo(source).Length && File.GetLastWriteTimeUtc(copy) == File.GetLastWriteTimeUtc(source))
			{
				return PreviouslyDownloaded;
			}
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
			Directory.CreateDirectory(folder);
			File.Copy(source, copy);
			File.SetLastWriteTimeUtc(copy, File.GetLastWriteTimeUtc(source));
			return Downloaded;
		}

		// The server's list of a channel; null when it cannot be reached or has no such channel.
		static List<Media> ServerList(string channel)
		{
			if (s_contentFolder == null || Application.internetReachability == NetworkReachability.NotReachable)
			{
				return null;
			}
			return ReadList(Path.Combine(s_contentFolder, channel));
		}

		static string LocalFolder(string channel)
		{
			return Path.Combine(Application.persistentDataPath, "playclips", channel);
		}

		static List<Media> ReadList(string folder)
		{
			string list = Path.Combine(folder, "media.txt");
			if (!File.Exists(list))
			{
				return null;
			}
			return File.ReadAllLines(list).Where(line => line.Trim().Length > 0).Select(line => new Media(line.Trim())).ToList();
		}

		static void WriteList(string folder, List<Media> medias)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllLines(Path.Combine(folder, "media.txt"), medias.Select(media => media.Line));
		}

		// The one file of a media's folder, or null.
		static string FileOf(string folder)
		{
			return Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;
		}

		static Dictionary<string, int> Weights(string tags)
		{
			Dictionary<string, int> weights = new Dictionary<string, int>();
			foreach (string pair in tags.Split("¬/", StringSplitOptions.RemoveEmptyEntries))
			{
				string[] tagAndWeight = pair.Split("#&");
				if (tagAndWeight[0].Length > 0)
				{
					weights[tagAndWeight[0]] = int.Parse(tagAndWeight[1]);
				}
			}
			return weights;
		}
	}

	// What load and loadByGroups give back: the handle of a load.
	internal sealed class PlayClipsLoad
	{
		internal readonly string m_id;
		internal readonly string m_channel;
		internal readonly string[] m_medias;
		internal readonly string[] m_groups;
		internal readonly Dictionary<string, string> m_status = new Dictionary<string, string>();
		internal int m_frame;
		internal double m_time;
		internal bool m_paused;
		internal bool m_complete;
		internal bool m_errors;

		internal PlayClipsLoad(int number, string channel, string[] medias, string[] groups)
		{
			m_id = number.ToString();
			m_channel = channel;
			m_medias = medias;
			m_groups = groups;
		}

		public string getLoadId()
		{
			return m_id;
		}
	}

	// What getPath gives back: a map from media id to path.
	internal sealed class PlayClipsPathMap
	{
		internal readonly Dictionary<string, string> m_paths = new Dictionary<string, string>();

		public bool containsKey(string key)
		{
			return m_paths.ContainsKey(key);
		}

		public string get(string key)
		{
			return m_paths[key];
		}
	}
}
