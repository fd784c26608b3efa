using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Starts the program afresh, as the start program does, with settings in a new folder.
	public static class Play
	{
		public static void Start ()
		{
			string prefs = Path.Combine (Path.GetTempPath (), "game-tests-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (prefs);
			Environment.SetEnvironmentVariable ("GAME_PREFS_DIR", prefs);
			Engine.Reset ();
			Program.Start ();
			Engine.Frame ();
		}

		// Types the commands as a user would; each must reach what it names.
		public static void Run (params string[] commands)
		{
			foreach (string command in commands) {
				Assert.True (Program.Execute (command), command);
			}
		}
	
		// Runs frames until the condition holds (the relay answers in real time), then a few more so
		// that late repeats show.
		public static void FramesUntil (Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew ();
			while (!condition ()) {
				Assert.True (watch.ElapsedMilliseconds < 30000, "timed out");
				Engine.Frame ();
				Thread.Sleep (5);
			}
			for (int i = 0; i < 10; i++) {
				Engine.Frame ();
				Thread.Sleep (5);
			}
		}

		// How many players the relay has put in the network's room: -1 while it has none, 0 while
		// the room asked for is not made yet.
		public static int RoomPlayers (NetworkBase network)
		{
			Room room = ((LoadBalancingClient)typeof (PhotonNetwork).GetField ("client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (network)).CurrentRoom;
			return room == null ? -1 : room.PlayerCount;
		}
	}
}
