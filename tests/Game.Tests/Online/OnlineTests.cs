using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests.Online
{
	// Two players through the relay: the host in a second start program, the client in this process.
	public class OnlineTests : IDisposable
	{
		PhotonRelay.RelayServer relay = new PhotonRelay.RelayServer ();
		Process host;
		List<string> hostOutput = new List<string> ();

		public void Dispose ()
		{
			if (!host.HasExited) {
				host.Kill ();
			}
			Engine.Reset ();
			relay.Stop ();
		}

		// The start program with its own settings, typing the host's commands.
		void StartHost (string relayAddress, params string[] commands)
		{
			ProcessStartInfo start = new ProcessStartInfo ("dotnet", Path.Combine (AppContext.BaseDirectory, "Host.dll")) {
				RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
			};
			start.Environment ["PHOTON_RELAY_ADDRESS"] = relayAddress;
			start.Environment ["OPENKIT_USER"] = "Anna";
			start.Environment ["GAME_PREFS_DIR"] = Directory.CreateDirectory (Path.Combine (Path.GetTempPath (), "game-tests-" + Guid.NewGuid ().ToString ("N"))).FullName;
			host = Process.Start (start);
			host.OutputDataReceived += (sender, e) => {
				lock (hostOutput) {
					hostOutput.Add (e.Data);
				}
			};
			host.BeginOutputReadLine ();
			host.StandardInput.Write (string.Join ("\n", commands) + "\n");
			host.StandardInput.Close ();
		}

		// A line of the host's output that ends with the text.
		bool HostSaid (string text)
		{
			lock (hostOutput) {
				return hostOutput.Any (line => line != null && line.EndsWith (text));
			}
		}

		void WaitForHost (string text)
		{
			Stopwatch watch = Stopwatch.StartNew ();
			while (!HostSaid (text)) {
				Assert.True (watch.Elapsed.TotalSeconds < 60, "the host never said " + text);
				Thread.Sleep (50);
			}
		}

		static float FlatDistance (Vector3 a, Vector3 b)
		{
			a.y = b.y = 0;
			return (a - b).magnitude;
		}

		// Where the record has the unit in the turn.
		static IEnumerable<Vector3> Track (TurnCalculatedMessage turn, Element element)
		{
			return turn.PosSnapsMsgs.Where (m => m.SimulationObjectId == element.SimulationObjectId).SelectMany (m => m.Snapshots).Select (s => s.position);
		}

		[Fact]
		public void MatchedPlayersPlayATurnAndChat ()
		{
			string address = "127.0.0.1:" + relay.Start (0);
			StartHost (address, "tap PlayButton", "tap PlayOnlineButton", "until Title: Create Game", "tap CreateTurnBasedToggle", "tap CreateButton",
				"until phase Setup", "wait 5s", "tap EndTurnButton", "until phase Orders", "dragground 150 80 80 40", "tap EndTurnButton",
				"until phase Playback", "until ChatRow1: Ready", "tap ChatButton", "keyboard Hold the bridge", "show", "until phase Orders", "quit");
			Environment.SetEnvironmentVariable ("PHOTON_RELAY_ADDRESS", address);
			Play.Start ();
			Play.Run ("tap PlayButton", "tap PlayOnlineButton", "until Title: Create Game", "tap CreateTurnBasedToggle");
			// The host's room is there once the relay has answered its request to make it ("Joined").
			WaitForHost ("Joined");
			Play.Run ("tap CreateButton", "until phase Setup");

			// Both play the scenario the host picked; the host is the room's first player.
			BattleGlobals battle = BattleGlobals.Instance;
			Assert.False (Globals.Instance.IsHost);
			Assert.NotEqual (ScenarioManager.ScenarioId.Any, Globals.Instance.SelectedScenarioId);
			WaitForHost ("Scene name to load = [" + Application.loadedLevelName + "]");
			Assert.Equal ("Anna", battle.OpponentPlayer.Nickname);
			Assert.Equal (new[] { 1, 0 }, new[] { battle.LocalPlayer.Id, battle.OpponentPlayer.Id });

			// A team set up elsewhere is there in the first turn the host calculates and this side
			// plays back; then each side gives an order, and this side waits, shown the host's
			// progress.
			Element anton = battle.ActiveElements.First (e => e.name == "Anton 1"), able = battle.ActiveElements.First (e => e.name == "Able 1");
			Play.Run ("wait 5s", "dragground 150 420 170 450", "tap EndTurnButton", "until phase Orders");
			Assert.True (FlatDistance (anton.xform.position, new Vector3 (170, 0, 450)) < 1f);
			Vector3 antonStart = anton.xform.position, ableStart = able.xform.position;
			float progressShown = -1;
			battle.OnPhaseChanged += phase => progressShown = phase == BattleGlobals.Phase.Playback ? battle.BattleGUI.NetworkCalculationProgress : progressShown;
			Play.Run ("dragground 170 450 100 470", "tap ChatButton", "keyboard Ready", "tap EndTurnButton", "until phase WaitingForNetwork", "until phase Playback");
			TurnCalculatedMessage turn = battle.CurrentTurnRecord;
			Assert.Equal (1f, progressShown);
			Play.Run ("until ChatRow1: Hold the bridge", "until phase Orders");

			// Where the host's record leaves each unit, the playback here leaves it, and each side's
			// order took its unit on its way.
			foreach (SimObjectPositionSnapshotsMessage snapshots in turn.PosSnapsMsgs) {
				Element element = battle.ActiveElements.First (e => e.SimulationObjectId == snapshots.SimulationObjectId);
				Assert.True (FlatDistance (element.xform.position, snapshots.Snapshots.Last ().position) < 0.1f, element.name);
			}
			Assert.Contains (Track (turn, anton), p => FlatDistance (p, new Vector3 (100, 0, 470)) < FlatDistance (antonStart, new Vector3 (100, 0, 470)) - 20f);
			Assert.Contains (Track (turn, able), p => FlatDistance (p, new Vector3 (80, 0, 40)) < FlatDistance (ableStart, new Vector3 (80, 0, 40)) - 20f);
			Assert.Equal (1, battle.turnsRemaining);

			Assert.True (host.WaitForExit (60000));
			Assert.True (HostSaid ("| ChatRow1: Ready"));
		}

		[Fact]
		public void SurrenderWhileTheHostWaitsEndsTheGameOnBothSides ()
		{
			string address = "127.0.0.1:" + relay.Start (0);
			StartHost (address, "tap PlayButton", "tap PlayOnlineButton", "until Title: Create Game", "tap CreateTurnBasedToggle", "tap CreateButton",
				"until phase Setup", "wait 5s", "tap EndTurnButton", "until phase Orders", "tap EndTurnButton", "show", "until OkButton: OK", "show", "quit");
			Environment.SetEnvironmentVariable ("PHOTON_RELAY_ADDRESS", address);
			Play.Start ();
			Play.Run ("tap PlayButton", "tap PlayOnlineButton", "until Title: Create Game", "tap CreateTurnBasedToggle");
			WaitForHost ("Joined");
			Play.Run ("tap CreateButton", "until phase Setup", "wait 5s", "tap EndTurnButton", "until phase Orders");

			// The host has ended its turn and waits for this side's orders; this side surrenders, and
			// both see the host's report.
			WaitForHost ("| phase WaitingForNetwork");
			Play.Run ("tap QuitButton", "tap SurrenderButton", "until OkButton: OK");
			Assert.True (host.WaitForExit (60000));
			Assert.True (HostSaid ("| OkButton: OK"));
		}
	}
}
