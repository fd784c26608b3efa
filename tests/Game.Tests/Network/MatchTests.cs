/*
 * Runs two PhotonNetwork clients in one process against a relay started on a port chosen for each
 * test, and pumps frames with Play.FramesUntil until a callback fires or a room count is reached.
 * Engine.Reset runs both before and after each test, so the clients of one test start from a clean
 * engine. Result records what each match callback saw of Globals.Instance.Players at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests.Network
{
	// Two clients of the game's own PhotonNetwork in one process, through the relay stand-in.
	public class MatchTests : IDisposable
	{
		PhotonRelay.RelayServer relay = new PhotonRelay.RelayServer ();

		public MatchTests ()
		{
			Engine.Reset ();
			Environment.SetEnvironmentVariable ("PHOTON_RELAY_ADDRESS", "127.0.0.1:" + relay.Start (0));
		}

		public void Dispose ()
		{
			Engine.Reset ();
			relay.Stop ();
		}

		/// <summary>
		/// Both clients log in as "Player", so every match here pairs two players of the same name.
		/// </summary>
		static NetworkBase Client (string name)
		{
			NetworkBase network = new GameObject (name).AddComponent<PhotonNetwork> ();
			network.Init ();
			network.Login ("Player", "none", null);
			return network;
		}

		// Each match result, with the players (shared by both clients here) as they were when it came.
		class Result
		{
			public List<string> calls = new List<string> ();
			/// <summary>
			/// Each get builds a new delegate over the same list; a callback with two players and
			/// local id 1 adds "True local=1 players=2".
			/// </summary>
			public Action<bool, string> Handler {
				get {
					return (ok, text) => calls.Add (ok + " local="
						+ string.Join (",", Globals.Instance.Players.Where (p => p.IsLocal).Select (p => p.NativeId))
						+ " players=" + Globals.Instance.Players.Count ());
				}
			}
		}

		[Fact]
		public void TwoPlayersOfTheSameNameMatchAndChat ()
		{
			NetworkBase host = Client ("Host"), joiner = Client ("Joiner");
			Result hosted = new Result (), joined = new Result ();
			host.CreateMatch (3, PlayerSkillLevel.Anyone, PlayerStyle.TurnBased, 0, hosted.Handler);
			// The host must be alone in its room before the joiner searches, so the joiner finds
			// that room instead of opening one.
			Play.FramesUntil (() => Play.RoomPlayers (host) == 1);
			joiner.CreateMatch (3, PlayerSkillLevel.Anyone, PlayerStyle.TurnBased, 1, joined.Handler);
			Play.FramesUntil (() => hosted.calls.Count > 0 && joined.calls.Count > 0);
			// Each side reports success with two players, the host holding local id 1 and the
			// joiner local id 2.
			Assert.Equal (new[] { "True local=1 players=2" }, hosted.calls);
			Assert.Equal (new[] { "True local=2 players=2" }, joined.calls);

			List<string> heard = new List<string> ();
			host.AddMessageHandler (typeof (ChatMessage), msg => heard.Add ("host heard " + ((ChatMessage)msg).Text));
			joiner.AddMessageHandler (typeof (ChatMessage), msg => heard.Add ("joiner heard " + ((ChatMessage)msg).PlayerId + " " + ((ChatMessage)msg).Text));
			joiner.SendMessage (new ChatMessage { PlayerId = 2, Text = "Ready" });
			Play.FramesUntil (() => heard.Count > 0);
			// While the battle scene loads, what arrives waits until the scene is up.
			joiner.HandleSceneLoading (true);
			host.SendMessage (new ChatMessage { PlayerId = 1, Text = "Hold the bridge" });
			// The pause gives the relay time to deliver, and one frame lets the joiner handle it;
			// the joiner must still have heard nothing.
			Thread.Sleep (300);
			Engine.Frame ();
			Assert.Equal (new[] { "host heard Ready" }, heard);
			joiner.HandleSceneLoading (false);
			// Once loading ends, the held message is handled.
			Play.FramesUntil (() => heard.Count > 1);
			Assert.Equal (new[] { "host heard Ready", "joiner heard 1 Hold the bridge" }, heard);
		}

		[Fact]
		public void CancelledMatchIsNotJoined ()
		{
			NetworkBase first = Client ("First"), second = Client ("Second");
			Result cancelled = new Result (), hosted = new Result ();
			first.CreateMatch (3, PlayerSkillLevel.Anyone, PlayerStyle.Realtime, 0, cancelled.Handler);
			Play.FramesUntil (() => Play.RoomPlayers (first) == 1);
			first.CancelMatch ();
			// Waits for RoomPlayers to give -1 after the cancel.
			Play.FramesUntil (() => Play.RoomPlayers (first) == -1);
			second.CreateMatch (3, PlayerSkillLevel.Anyone, PlayerStyle.Realtime, 0, hosted.Handler);
			Play.FramesUntil (() => Play.RoomPlayers (second) == 1);
			// The second client opens its own room, alone, and neither match callback has fired.
			Assert.Empty (cancelled.calls);
			Assert.Empty (hosted.calls);
		}

		[Fact]
		public void NoServerRaisesTheNetworkError ()
		{
			// With the relay stopped before login, the connection fails and exactly one error is
			// raised.
			relay.Stop ();
			List<string> errors = new List<string> ();
			PhotonNetwork network = new GameObject ("Offline").AddComponent<PhotonNetwork> ();
			network.OnNetworkError += (title, text) => errors.Add (title + ": " + text);
			network.Login ("Player", "none", null);
			Play.FramesUntil (() => errors.Count > 0);
			Assert.Equal (new[] { "Network Error: Please try again later. The error was: Network error: ExceptionOnConnect" }, errors);
		}
	}
}
