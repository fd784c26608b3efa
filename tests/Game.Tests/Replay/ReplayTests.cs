using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Phase = BattleGlobals.Phase;

namespace Game.Tests.Replay
{
	public class ReplayTests : IDisposable
	{
		// The menu keeps the last game watched or resumed across scenes; the next test starts without it.
		public void Dispose()
		{
			Globals.Instance.ReplayFilename = null;
			Globals.Instance.IsResumingGame = false;
		}

		static BattleGlobals Battle
		{
			get { return BattleGlobals.Instance; }
		}

		static Vector3 Able
		{
			get { return Battle.ActiveElements.First(e => e.name == "Able 1").xform.position; }
		}

		static PlaybackManager MenuPlayback
		{
			get { return GameObject.Find("PageReplays").GetComponent<PlaybackManager>(); }
		}

		// A solo battle in turns on the American side: one turn, then Able is sent to the crossroads and
		// a second turn played back, paused at its 30th second to return Able's position there.
		static Vector3 PlayTwoTurns()
		{
			Play.Start();
			Play.Run("tap SettingsButton", "tap TurnBasedToggle", "tap BackButton", "tap SoloButton", "tap AmericanButton", "tap CrossroadsVillageRow", "tap PlayScenarioButton", "until phase Setup", "wait 5s",
				"tap EndTurnButton", "until phase Orders", "dragground 150 80 250 200", "tap EndTurnButton", "until phase Playback", "tap PlaybackButton", "slide TimeSlider 0.5");
			Vector3 halfway = Able;
			Play.Run("tap PlaybackButton", "until phase Orders");
			return halfway;
		}

		static void Leave()
		{
			Play.Run("tap QuitButton", "tap QuitConfirmButton", "until page Splash");
		}

		static float FlatDistance(Vector3 a, Vector3 b)
		{
			a.y = b.y = 0;
			return (a - b).magnitude;
		}

		[Fact]
		public void GameSavedAtPlaybackIsListedWithItsScenarioPlayersAndTurnsLeft()
		{
			Play.Start();
			Play.Run("tap SettingsButton", "tap TurnBasedToggle", "tap BackButton", "tap SoloButton", "tap AmericanButton", "tap CrossroadsVillageRow", "tap PlayScenarioButton", "until phase Setup", "wait 5s",
				"tap EndTurnButton", "until phase Playback", "until SavedGameText: Game saved");
			string player = Battle.LocalPlayer.Nickname;
			Leave();

			Play.Run("tap LoadButton");
			Assert.Contains("Where1: Crossroads Village", Program.ScreenLines());
			Assert.Contains("Status1: 2 turns remaining", Program.ScreenLines());
			PlaybackManager.Replay saved = Assert.Single(MenuPlayback.AvailableReplays);
			Assert.True(saved.hasAIPlayer);
			Assert.Equal(new[] { player, "AI" }, new[] { saved.player1Name, saved.player2Name });
			Assert.Equal(ScenarioManager.ScenarioId.CrossroadsVillage, ScenarioManager.GetScenarioId(saved.scenarioName));
		}

		[Fact]
		public void WatchingPlaysTheRecordedTurnsBackWithEveryUnit()
		{
			Vector3 halfway = PlayTwoTurns();
			Leave();
			Play.Run("tap ReplaysButton", "tap WatchButton", "until phase Playback");
			Assert.Equal(120f, Battle.PlaybackManager.MaxTime);
			Assert.DoesNotContain(Program.ScreenLines(), line => line.StartsWith("EndTurnButton"));

			// The slider spans both turns: three quarters in is the second turn's 30th second.
			Play.Run("tap PlaybackButton", "slide TimeSlider 0.75", "wait 1");
			Assert.True(FlatDistance(halfway, Able) < 0.01f);
			Assert.All(Battle.ActiveElements.Select(e => e.GetComponent<VisibilityManager>()).Where(v => v != null), v => Assert.True(v.IsVisible));

			// It plays on past a turn's 60 seconds to the end of the game.
			Play.Run("tap PlaybackButton", "wait 40s");
			Assert.Equal(Phase.Playback, Battle.CurrentPhase);
			Assert.True(Battle.PlaybackTime > 120f);

			// The tutorial started next is a game of its own, not the replay.
			Leave();
			Play.Run("tap TutorialButton", "tap YesButton", "until phase Setup", "until EndTurnButton");
			Assert.Null(Globals.Instance.ReplayFilename);
		}

		[Fact]
		public void ResumedGamePlaysItsLastTurnAndGoesOn()
		{
			PlayTwoTurns();
			Vector3 end = Able;
			Leave();
			Play.Run("tap LoadButton", "tap ResumeButton", "until phase Playback");
			Assert.Equal(1, Battle.turnsRemaining);
			Play.Run("until phase Orders");
			Assert.True(FlatDistance(end, Able) < 0.01f);

			// Able goes on to the crossroads in the last turn, which is added to the same file; the game
			// is then finished: no longer offered under Load, still under Replays.
			Play.Run("tap EndTurnButton", "until phase Playback", "until OkButton: OK", "tap OkButton");
			Assert.True(FlatDistance(end, Able) > 5f);
			Leave();
			Play.Run("tap LoadButton");
			Assert.DoesNotContain("Where1: Crossroads Village", Program.ScreenLines());
			Play.Run("tap BackButton", "tap ReplaysButton");
			Assert.Contains("Status1: Finished", Program.ScreenLines());
		}

		[Fact]
		public void DamagedFileIsRefused()
		{
			Play.Start();
			Play.Run("tap SettingsButton", "tap TurnBasedToggle", "tap BackButton", "tap SoloButton", "tap AmericanButton", "tap CrossroadsVillageRow", "tap PlayScenarioButton", "until phase Setup", "wait 5s",
				"tap EndTurnButton", "until phase Playback");
			Leave();
			string file = Assert.Single(MenuPlayback.AvailableReplays).filename;
			byte[] bytes = File.ReadAllBytes(file);
			File.WriteAllBytes(file, bytes.Take(bytes.Length - 10).ToArray());

			Assert.Null(MenuPlayback.Read(file, false, false));
			Play.Run("tap LoadButton");
			Assert.DoesNotContain(Program.ScreenLines(), line => line.StartsWith("Where1"));
		}
	}
}
