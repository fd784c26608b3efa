/*
 * Runs one relay per test and passes its address to the game through PHOTON_RELAY_ADDRESS. Dispose
 * resets the engine, stops the relay and clears the variable. The test creates an online game, and
 * a second client asks for the same scenario so the game matches and loads it.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.Menu
{
	// The Joining page against an opponent of the game's own PhotonNetwork, through the relay stand-in.
	public class JoiningTests : IDisposable
	{
		PhotonRelay.RelayServer relay = new PhotonRelay.RelayServer();

		public JoiningTests()
		{
			// The address uses whatever port Start returns for the requested port 0.
			Environment.SetEnvironmentVariable("PHOTON_RELAY_ADDRESS", "127.0.0.1:" + relay.Start(0));
		}

		public void Dispose()
		{
			Engine.Reset();
			relay.Stop();
			Environment.SetEnvironmentVariable("PHOTON_RELAY_ADDRESS", null);
		}

		[Fact]
		public void MatchedGameLoadsTheChosenScenario()
		{
			Play.Start();
			Play.Run("tap PlayButton", "tap PlayOnlineButton", "until Title: Create Game", "tap SelectScenariosButton",
				"tap RavensteinBridgeRow", "tap PlayScenarioButton", "tap CreateButton");
			Assert.Contains("page Joining", Program.ScreenLines());
			// The local client must sit alone in its room before the opponent searches, or the
			// opponent could open its own room.
			Play.FramesUntil(() => Play.RoomPlayers(NetworkManager.Instance.Network) == 1);

			PhotonNetwork opponent = new GameObject("Opponent").AddComponent<PhotonNetwork>();
			opponent.Login("Opponent", "none", null);
			opponent.CreateMatch((int)ScenarioManager.ScenarioId.RavensteinBridge, PlayerSkillLevel.Anyone, PlayerStyle.Realtime, -1, (ok, text) => { });
			Play.FramesUntil(() => Application.loadedLevelName == "RavensteinBridgeLowQuality");
			Assert.Equal(CombatMissionCommon.ConnectionType.Internet, Globals.Instance.ConnectionType);
		}
	}
}
