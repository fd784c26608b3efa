/*
 * Drives solo real-time battles on the Crossroads Village scenario through menu commands, then
 * checks engine state directly: movement over the heightfield, a projectile hit, building and
 * vehicle occupancy, victory-location scoring and terrain ray tracing. Each test begins with
 * StartBattle, issues further commands through Play.Run, and reads components of units found by
 * their scene names.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests.Sim
{
	// Battles started from the menu as a player would, in real time (the fresh settings' choice), as Americans.
	public class SimulationTests
	{
		static void StartBattle ()
		{
			Play.Start ();
			// The 10-second wait comes before the first end of turn; the assertion stops every
			// test at once if the battle did not switch to the Realtime phase, on which the later
			// timed waits rely.
			Play.Run ("tap SoloButton", "tap AmericanButton", "tap CrossroadsVillageRow", "tap PlayScenarioButton", "wait 10s", "tap EndTurnButton");
			Assert.Equal (BattleGlobals.Phase.Realtime, BattleGlobals.Instance.CurrentPhase);
		}

		static Element Unit (string name)
		{
			// GameObject.Find returns null for a name not in the scene, so a misnamed unit fails
			// here with a null reference rather than an assertion.
			return GameObject.Find (name).GetComponent<Element> ();
		}

		[Fact]
		public void OrderedUnitWalksToThePointOverTheGroundAndStops ()
		{
			StartBattle ();
			// The double-tap selects the observers by their icon, then a fast move is ordered to
			// ground point (280, 150), with 45 s of game time to get there.
			Play.Run ("doubletap Observers 1 Icon", "tap MoveFastButton", "ground 280 150", "wait 45s");
			Element observer = Unit ("Observers 1");
			Heightfield ground = BattleGlobals.Instance.Heightfield;
			// Arrival means within 1.5 m in x and z, standing on the terrain (height equal to the
			// heightfield's to 2 decimals) above 2 m, with no waypoint left and zero velocity.
			Assert.True (Utility.IsWithin2D (observer.xform.position, new Vector3 (280, 0, 150), 1.5f), observer.xform.position.ToString ());
			Assert.Equal (ground.GetElevation (observer.xform.position), observer.xform.position.y, 2);
			Assert.True (observer.xform.position.y > 2f);
			Assert.Null (observer.CurrentWaypoint);
			Assert.Equal (Vector3.zero, observer.Velocity);
		}

		[Fact]
		public void ShotThatHitsDamagesAndSuppressesItsTarget ()
		{
			StartBattle ();
			Element shooter = Unit ("Able 1"), target = Unit ("Anton 1");
			Weapon rifle = shooter.GetComponentInChildren<Weapon> ();
			// The shot starts 10 m along negative z from the target's aim point, in world space,
			// and flies along positive z straight at it.
			Vector3 aim = target.xform.TransformPoint (target.aimPoint), from = aim + new Vector3 (0, 0, -10);
			Projectile shot = rifle.GetComponent<Munition> ().SpawnProjectile (from, Vector3.forward, new ShotSnapshot (), rifle, shooter);
			shot.recordedLaunch = new ProjectileLaunch { LaunchPosition = from };
			Play.Run ("wait 1");
			// One second of game time lets the shot arrive; any endurance under 100 and any
			// suppression count as the hit.
			Assert.True (target.GetComponent<ElementComponent> ().endurance < 100);
			Assert.True (target.Suppression > 0);
		}

		[Fact]
		public void TeamEntersBuildingAndEmbarksInVehicle ()
		{
			StartBattle ();
			Element leader = Unit ("Able 1");
			// The view is panned west to the team, and later east to the halftrack, so their icons show.
			Play.Run ("dragground 160 100 250 100", "doubletap Able 1 Icon", "tap MoveFastButton", "ground 170 140", "wait 60s");
			// Every member of the leader's group must be in the Barn, not only the leader.
			foreach (Element member in leader.Group.Elements) {
				Assert.Equal ("Barn", member.OccupiedBuilding.name);
			}

			Vehicle halftrack = Unit ("Halftrack").GetComponent<Vehicle> ();
			// The halftrack is emptied first, so the count of four afterwards comes only from
			// Baker's team boarding after its move to (330, 90).
			Play.Run ("dragground 340 110 160 110", "doubletap Halftrack Icon", "tap DisembarkButton", "wait 1");
			Assert.Equal (0, halftrack.NumOccupants);
			Play.Run ("doubletap Baker 1 Icon", "tap MoveButton", "ground 330 90", "wait 20s");
			Assert.Equal (4, halftrack.NumOccupants);
			Assert.Equal (halftrack, Unit ("Baker 4").OccupiedVehicle);
		}

		[Fact]
		public void VictoryLocationScoresForTheForceThatHoldsIt ()
		{
			StartBattle ();
			VictoryLocation crossroads = GameObject.Find ("Crossroads").GetComponent<VictoryLocation> ();
			Assert.Equal (VictoryLocation.VictoryState.Neutral, crossroads.State);
			// The computer's German vehicles drive onto the crossroads and hold it; the after-action
			// report then scores the objective for them.
			Play.Run ("wait 60s");
			Assert.Equal (VictoryLocation.VictoryState.Force1, crossroads.State);
			// The summary's objective lines must agree with Force1 holding the crossroads.
			Play.Run ("until Summary:");
			Assert.Contains ("RedObjectives: Secured", Program.ScreenLines ());
			Assert.Contains ("BlueObjectives: Failed", Program.ScreenLines ());
		}

		[Fact]
		public void RayTraceFindsTheRidgeBetweenUnitsAndMissesOverFlatGround ()
		{
			StartBattle ();
			Heightfield ground = BattleGlobals.Instance.Heightfield;
			Vector3 hit = Vector3.zero;
			Ray overRidge = Between (Unit ("Halftrack"), Unit ("Schuetzenwagen"));
			// A positive result is a hit within 320 along the ray, written into hit; it must fall
			// between z 125 and 200 and lie on the surface to one decimal.
			Assert.True (ground.RayTrace (overRidge, 320f, ref hit) > 0);
			Assert.InRange (hit.z, 125f, 200f);
			Assert.Equal (ground.GetElevation (hit), hit.y, 1);
			// A negative result is a miss: nothing on the ground blocks the line between these two
			// units within 340.
			Assert.True (ground.RayTrace (Between (Unit ("Able 1"), Unit ("Anton 1")), 340f, ref hit) < 0);
		}

		static Ray Between (Element from, Element to)
		{
			// Both aim points are taken from local to world space; Unity's Ray normalizes its
			// direction, so trace lengths are world distances.
			Vector3 start = from.xform.TransformPoint (from.aimPoint);
			return new Ray (start, to.xform.TransformPoint (to.aimPoint) - start);
		}
	}
}
