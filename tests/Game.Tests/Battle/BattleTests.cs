/*
 * Plays solo battles through text commands given to Play.Run and Program.Execute, then checks the
 * singleton battle state and the lines Program.ScreenLines renders. Each test first calls
 * StartBattle, which boots the game and goes from the menu to the Setup phase. The turn-based test
 * follows one battle through all three turns and its report; the others cover pausing in real time
 * and surrender.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Phase = BattleGlobals.Phase;

namespace Game.Tests.Battle
{
	public class BattleTests
	{
		/// <summary>
		/// Read anew on each access, so it gives the BattleGlobals instance of the current run.
		/// </summary>
		static BattleGlobals Battle
		{
			get { return BattleGlobals.Instance; }
		}

		// From the menu into a solo battle on the American side, past the camera's opening fly-over.
		static void StartBattle(bool realtime)
		{
			Play.Start();
			// Real time is the settings' default, so only the turn-based run taps the toggle
			// before choosing Solo.
			if (!realtime)
			{
				Play.Run("tap SettingsButton", "tap TurnBasedToggle", "tap BackButton");
			}
			Play.Run("tap SoloButton", "tap AmericanButton", "tap CrossroadsVillageRow", "tap PlayScenarioButton", "until phase Setup", "wait 5s");
		}

		/// <summary>
		/// Distance on the ground plane with height ignored: (0,5,0) and (3,-2,4) give 5.
		/// </summary>
		static float FlatDistance(Vector3 a, Vector3 b)
		{
			a.y = b.y = 0;
			return (a - b).magnitude;
		}

		[Fact]
		public void SoloTurnBattleRunsFromSetupToTheReport()
		{
			StartBattle(false);
			List<Phase> phases = new List<Phase>();
			// Subscribed after Setup, so the list holds only the changes the turns make.
			Battle.OnPhaseChanged += phases.Add;
			Assert.Equal(Battle.ActiveElements.Count(), Battle.ActiveElements.Select(e => e.SimulationObjectId).Distinct().Count());
			Assert.True(Battle.LocalPlayer.Force.IsPreferredByLocalPlayer && Battle.OpponentPlayer.IsAI);
			Assert.Contains("GameStatusText: 3 turns remaining", Program.ScreenLines());

			Play.Run("tap EndTurnButton", "until phase Playback");
			// One turn runs 60 seconds of simulation and takes the remaining turns from 3 to 2.
			Assert.Equal(60f, Battle.SimulationTimeTotal, 2);
			Assert.Equal(2, Battle.turnsRemaining);
			Play.Run("until phase Orders");

			// A drag from a squad's leader to the crossroads gives it a waypoint there.
			Element able = Battle.ActiveElements.First(e => e.name == "Able 1");
			Vector3 start = able.xform.position, goal = new Vector3(250, 0, 200);
			// The drag runs from ground point (150, 80), under Able 1's leader, to (250, 200), the
			// goal, and the waypoint must land within 2 units of it.
			Play.Run("dragground 150 80 250 200");
			Assert.Equal(1, able.NumberOfWaypoints);
			Assert.True(FlatDistance(able.CurrentWaypoint.xform.position, goal) < 2f);

			// An order button asks for its point, and the next tap on the ground gives it.
			Element sherman = Battle.ActiveElements.First(e => e.name == "Sherman");
			// Move Fast leaves the camera controller waiting for a point instead of giving the
			// order at once.
			Play.Run("doubletap Sherman Icon", "tap MoveFastButton");
			Assert.True(Battle.CameraController.IsPrompting);
			Play.Run("ground 250 230");
			Assert.False(Battle.CameraController.IsPrompting);
			Assert.Equal(Command.MoveFast, sherman.LastWaypoint.command);
			Assert.True(FlatDistance(sherman.LastWaypoint.xform.position, new Vector3(250, 0, 230)) < 2f);

			// It walks there in the calculation, is shown on its way in the playback, which the end
			// turn button cuts short, and ends the turn nearer.
			Play.Run("tap EndTurnButton", "until phase Playback", "wait 30s");
			float halfway = FlatDistance(able.xform.position, start);
			Play.Run("tap EndTurnButton");
			Assert.Equal(Phase.Orders, Battle.CurrentPhase);
			// The mid-playback distance must be at least 5 units from the start and 5 short of the
			// end-of-turn distance, so the unit was shown partway and the tap jumped to the turn's
			// result.
			Assert.InRange(halfway, 5f, FlatDistance(able.xform.position, start) - 5f);
			Assert.True(FlatDistance(able.xform.position, goal) < FlatDistance(start, goal) - 20f);

			// The third End Turn uses up the last turn, and the run waits for the report's OK
			// button.
			Play.Run("tap EndTurnButton", "until phase Orders", "until OkButton: OK");
			Assert.True(Battle.IsGameOver);
			Assert.Contains(Program.ScreenLines(), line => line.StartsWith("Summary: ") && line.Contains("Victory"));
			// Three turns, each passing Calculation, Playback and Orders.
			Assert.Equal(new[] { Phase.Calculation, Phase.Playback, Phase.Orders, Phase.Calculation, Phase.Playback, Phase.Orders, Phase.Calculation, Phase.Playback, Phase.Orders }, phases);
			Assert.False(Program.Execute("tap EndTurnButton"));
			Play.Run("tap OkButton");
			Assert.DoesNotContain("OkButton: OK", Program.ScreenLines());
		}

		[Fact]
		public void RealtimeBattlePausesResumesAndCountsMinutes()
		{
			StartBattle(true);
			// In real time End Turn starts the clock, so 2 seconds of waiting give about 2 seconds
			// of simulation.
			Play.Run("tap EndTurnButton", "wait 2s");
			Assert.Equal(Phase.Realtime, Battle.CurrentPhase);
			Assert.InRange(Battle.SimulationTimeTotal, 1.5f, 2.5f);

			Play.Run("tap EndTurnButton");
			Assert.True(Battle.IsRealTimePaused);
			float paused = Battle.SimulationTimeTotal;
			Play.Run("wait 2s");
			Assert.Equal(paused, Battle.SimulationTimeTotal);

			// A third tap resumes; after about 62 seconds in all (2 before the pause, 60 after),
			// one turn is gone and 115 to 119 seconds remain.
			Play.Run("tap EndTurnButton", "wait 60s");
			Assert.False(Battle.IsRealTimePaused);
			Assert.Equal(Phase.Realtime, Battle.CurrentPhase);
			Assert.Equal(2, Battle.turnsRemaining);
			Assert.InRange(Battle.TimeRemaining, 115f, 119f);
		}

		[Fact]
		public void SurrenderEndsTheBattleForTheOpponent()
		{
			StartBattle(true);
			Play.Run("tap EndTurnButton", "wait 1s", "tap QuitButton", "tap SurrenderButton", "until OkButton: OK");
			Assert.True(Battle.LocalPlayer.HasSurrendered && Battle.LocalPlayer.Force.HasSurrendered);
			Assert.True(Battle.IsGameOver);
			float ended = Battle.SimulationTimeTotal;
			Play.Run("wait 1s");
			Assert.Equal(ended, Battle.SimulationTimeTotal);
			Assert.Contains("Summary: " + Battle.OpponentPlayer.Force.forceName + " Major Victory", Program.ScreenLines());
		}
	}
}
