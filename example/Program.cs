// The start program: plays Unity's part for the game. It builds the boot scene, runs the frame loop at 50 frames a
// second of real time and reads typed lines from stdin, each what a person does on the phone.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace StuntRacing
{
	public static class Program
	{
		public const string Usage = "usage: StuntRacing [--data DIR] [--map-server ADDRESS] [--lan-ip ADDRESS]";

		/// <summary>Applies the options and builds the boot scene on a fresh engine, as a new start of the game.</summary>
		public static void Boot(string[] args)
		{
			Engine.Reset();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--data") Application.persistentDataPath = System.IO.Path.GetFullPath(args[i + 1]);
				else if (args[i] == "--map-server") MapEditor.ServerAddress = args[i + 1];
				else if (args[i] == "--lan-ip") NetworkManager.LanAddress = args[i + 1];
				else throw new ArgumentException(Usage);
			}
			PlayerPrefs.Save();
			Scenes.Boot();
		}

		public static int Main(string[] args)
		{
			if (args.Length % 2 != 0) { Console.Error.WriteLine(Usage); return 2; }
			Boot(args);
			Engine.Step();
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			});
			reader.IsBackground = true;
			reader.Start();
			Stopwatch clock = Stopwatch.StartNew();
			float waitUntil = 0;
			long frame = 0;
			while (!Engine.QuitRequested)
			{
				string line;
				while (Time.time >= waitUntil && lines.TryTake(out line))
				{
					try { waitUntil = Time.time + Commands.Run(line); }
					catch (Exception e) { Console.WriteLine("! " + (e.InnerException ?? e).Message); }
				}
				if (lines.IsCompleted && Time.time >= waitUntil)
				{
					Application.Quit();
					break;
				}
				Engine.Step();
				frame++;
				long due = frame * 1000 / Engine.FrameRate - clock.ElapsedMilliseconds;
				if (due > 0) Thread.Sleep((int)due);
			}
			return 0;
		}
	}
}
