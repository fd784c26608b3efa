using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Tutorial
{
	public class TutorialTests
	{
		static global::Tutorial Tutorial
		{
			get { return UnityEngine.Object.FindObjectsOfType(typeof(global::Tutorial)).OfType<global::Tutorial>().Single(); }
		}

		static BootcampTutorial Bootcamp
		{
			get { return Tutorial.GetComponent<BootcampTutorial>(); }
		}

		// The clip the tutorial played last: a step's own, or the feedback on what the player did.
		static AudioClip Heard
		{
			get { return Tutorial.audio.clip; }
		}

		static string Ground(Vector3 p)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1}", p.x, p.z);
		}

		// From the menu into the tutorial, through its camera lessons.
		static void PlayCameraSteps()
		{
			Play.Start();
			Play.Run("tap TutorialButton", "tap YesButton", "until PopupMessage: Try dragging the camera around");
			Play.Run("drag 800 300 200 300", "until PopupMessage: Zoom out", "pinch 0.1", "until PopupMessage: Zoom in", "pinch 20",
				"until PopupMessage: Twist to rotate the camera", "twist 60", "until PopupMessage: Double-tap on the ground nearby");
			// The hint points 20 m north-east of where the view centres.
			Play.Run("pinch 0.25", "doubleground " + Ground(BattleGlobals.Instance.CameraController.OrbitTargetPosition + new Vector3(20, 0, 20)));
		}

		// On through the setup, the start of the battle, the pause and the turn to the east: the Sherman is to be selected.
		static void PlayToSelectSherman()
		{
			PlayCameraSteps();
			Play.Run("until PopupMessage: Place your Sherman", "wait 2s", "dragground 40 30 4 9",
				"until PopupMessage: Now place your infantry", "wait 2s", "dragground 30 60 9 1", "wait 2s",
				"tap EndTurnButton", "wait 1s", "tap EndTurnButton", "wait 2s", "twist -90", "wait 2s");
		}

		static Element RiflesLeader
		{
			get { return Bootcamp.charlieSquad.GetComponentsInChildren<Element>().Single(e => e.IsLeader); }
		}

		// The job file a user types: from the menu through every step; the last waits for the report.
		[Fact]
		public void TheJobCompletesEveryStepToTheLast()
		{
			string dir = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "host", "jobs", "tutorial.txt")))
			{
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			}
			Play.Start();
			Play.Run(File.ReadAllLines(Path.Combine(dir, "host", "jobs", "tutorial.txt")).Where(l => l != "quit").ToArray());
			Assert.True(Globals.Instance.HasCompletedBootcamp);
			Assert.Null(Engine.LastException);
		}

		[Fact]
		public void FirstStepsAreCompletedInOrderByTheActionsTheyAsk()
		{
			Play.Start();
			Play.Run("tap TutorialButton", "tap YesButton", "until PopupMessage: Try dragging the camera around");
			Assert.True(Globals.Instance.IsTutorial);
			Assert.Equal("BootcampLowQuality", Application.loadedLevelName);

			Play.Run("drag 800 300 200 300", "until PopupMessage: Zoom out", "pinch 0.1", "until PopupMessage: Zoom in");
			// A twist is not what the zoom step asks: it stays until the zoom.
			Play.Run("twist 60", "wait 4s", "until PopupMessage: Zoom in");
			Play.Run("pinch 20", "until PopupMessage: Twist to rotate the camera", "twist 60", "until PopupMessage: Double-tap on the ground nearby");
			Play.Run("doubleground " + Ground(BattleGlobals.Instance.CameraController.OrbitTargetPosition + new Vector3(20, 0, 20)));
			// The next step shows the Sherman, which is to be placed.
			Play.Run("until PopupMessage: Place your Sherman");

			// With both units placed, the end of the setup is announced, not a victory.
			Play.Run("wait 2s", "dragground 40 30 4 9", "until PopupMessage: Now place your infantry", "wait 2s", "dragground 30 60 9 1", "wait 2s");
			Assert.Same(Bootcamp.setupEndClip, Heard);
		}

		[Fact]
		public void SelectingTheWrongUnitIsRefusedWithItsFeedback()
		{
			PlayToSelectSherman();
			Element sherman = Bootcamp.sherman;
			Play.Run("ground " + Ground(RiflesLeader.xform.position));
			Assert.Same(Tutorial.wrongUnitSounds[0], Heard);
			Assert.False(BattleGlobals.Instance.SelectionManager.AreAnySelected);

			Play.Run("ground " + Ground(sherman.xform.position));
			Assert.Same(Tutorial.successSounds[0], Heard);
			Assert.Same(sherman, BattleGlobals.Instance.SelectionManager.GetSelectedElement());
		}

		[Fact]
		public void AMoveStepIsCompletedByAWaypointForTheRightUnitNearTheShownPoint()
		{
			PlayToSelectSherman();
			Element sherman = Bootcamp.sherman;
			Play.Run("ground " + Ground(sherman.xform.position), "wait 2s");
			GameObject marker = GameObject.Find("Tutorial/TutorialTarget");
			Assert.NotNull(marker);
			Vector3 shown = marker.transform.position;

			// A waypoint far from it is the wrong location, and is taken back.
			Play.Run("dragground " + Ground(sherman.xform.position) + " 60 60");
			Assert.Same(Tutorial.wrongLocationSounds[0], Heard);
			Assert.Equal(0, sherman.NumberOfWaypoints);

			Play.Run("dragground " + Ground(sherman.xform.position) + " " + Ground(shown + new Vector3(8, 0, 3)));
			Assert.Same(Tutorial.successSounds[0], Heard);
			Assert.Equal(Command.Move, sherman.CurrentWaypoint.command);
			Assert.True(sherman.CurrentWaypoint.IsLocked && sherman.AreOrdersLocked);
			// The next step shows the rifles, to be moved into their building.
			Play.Run("wait 1s");
			Assert.Equal(RiflesLeader.xform.position.x, GameObject.Find("Tutorial/TutorialTarget").transform.position.x, 1);
		}
	}
}
