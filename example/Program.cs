// The start: launches the game from its first scene, runs frames and prints the log and what the device shows.
using System;
using System.Collections.Generic;
using SynoRo.Servers;
using UnityEngine;

namespace SynoRo.Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			// The frame count comes from the first argument and defaults to 600; int.Parse throws
			// if that argument is not a number.
			int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
			Player.Reset();
			using BackendServer servers = new BackendServer();
			Host.Launch();
			// Dialogs can stay on screen for many frames, so this set makes each dialog print only
			// once, at the frame where it first appears.
			HashSet<Player.Dialog> shown = new HashSet<Player.Dialog>();
			for (int i = 0; i < frames; i++)
			{
				Player.Frame();
				foreach (Player.Dialog dialog in Player.Dialogs)
				{
					if (shown.Add(dialog))
					{
						// Frames are counted from 1, and newlines in the message become spaces so
						// each dialog prints on one line.
						Console.WriteLine("[device] frame " + (i + 1) + ": dialog \"" + dialog.Title + "\": " + dialog.Message.Replace("\n", " ") + " [" + string.Join("] [", dialog.Buttons) + "]");
					}
				}
			}
			Console.WriteLine("[example] " + frames + " frames, " + Time.time.ToString("0.00") + " s; frame rate " + Application.targetFrameRate + "; dialogs on screen " + Player.Dialogs.Count);
			if (Player.Dialogs.Count > 0)
			{
				// The title printed is the one of the last dialog in the list. Ten more frames
				// then run so that the effects of the press appear in the URLs and requests
				// printed below.
				Console.WriteLine("[example] pressing button 0 of \"" + Player.Dialogs[Player.Dialogs.Count - 1].Title + "\"");
				Player.PressDialogButton(0);
				Player.RunFrames(10);
			}
			foreach (string url in Player.OpenedUrls)
			{
				Console.WriteLine("[device] opened " + url);
			}
			foreach (Request request in servers.Received)
			{
				Console.WriteLine("[server] " + request.HttpMethod + " " + request.Path + " " + request.Body + " -> " + request.HttpStatus + " " + request.Response);
			}
			return 0;
		}
	}
}
