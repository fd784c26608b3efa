using System;
using System.IO;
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
	}
}
