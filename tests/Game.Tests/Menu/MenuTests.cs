/*
 * Checks the menu flow, settings, registration, sign-in and scenario lookups by running commands
 * with Play.Run and reading the screen lines. A false result from Program.Execute marks a tap that
 * the current page does not take.
 */
using System.Collections.Generic;
using CombatMissionCommon;
using UnityEngine;
using Xunit;

namespace Game.Tests.Menu
{
	public class MenuTests
	{
		/// <summary>
		/// Fetches the lines afresh on each call, so each assert sees the screen after the latest
		/// command.
		/// </summary>
		static List<string> Shown()
		{
			return Program.ScreenLines();
		}

		[Fact]
		public void SoloLeadsThroughChooseForceToScenarioAndBack()
		{
			Play.Start();
			Assert.Contains("page Splash", Shown());
			Assert.Contains("Title: Normandy v" + Globals.version, Shown());
			Assert.False(Program.Execute("tap BackButton"));

			Play.Run("tap SoloButton");
			Assert.Contains("page ChooseForce", Shown());
			Assert.Contains("Title: Choose Your Force", Shown());
			Assert.False(Program.Execute("tap SoloButton"));

			Play.Run("tap GermanButton");
			Assert.Contains("page Scenario", Shown());
			// Choosing German marks force 1 as the local player's preferred force.
			Assert.True(ForceManager.Instance.GetForce(1).IsPreferredByLocalPlayer);
			// Crossroads Village is the scenario already selected when the Scenario page opens.
			Assert.Equal(ScenarioManager.ScenarioId.CrossroadsVillage, Globals.Instance.SelectedScenarioId);

			Play.Run("tap BackButton");
			Assert.Contains("page ChooseForce", Shown());
			Play.Run("tap BackButton");
			Assert.Contains("page Splash", Shown());
		}

		[Fact]
		public void PremiumScenarioIsRefusedWhileFreeOneLoads()
		{
			Play.Start();
			Play.Run("tap SoloButton", "tap AmericanButton", "tap GrandcampRow", "tap PlayScenarioButton");
			Assert.Contains("scene SplashGUI", Shown());
			Assert.Contains("PurchaseLabel: This scenario is part of Scenario Pack 1. Buy the pack for Loading...?", Shown());

			// With billing unavailable the scenario stays unlicensed and the Scenario page remains
			// under the purchase prompt.
			Play.Run("tap PurchaseButton", "wait 5");
			Assert.Contains("PurchaseLabel: Billing is not available on this device", Shown());
			Assert.False(ScenarioManager.IsLicensed(ScenarioManager.ScenarioId.Grandcamp));
			Assert.Contains("page Scenario", Shown());

			Play.Run("tap DismissPurchaseButton", "tap CrossroadsVillageRow", "tap PlayScenarioButton");
			Assert.Contains("scene CrossroadsVillageLowQuality", Shown());
			// A solo game runs on this device as host, with no connection.
			Assert.True(Globals.Instance.IsHost);
			Assert.Equal(ConnectionType.None, Globals.Instance.ConnectionType);
		}

		[Fact]
		public void SettingsSurviveARestart()
		{
			Play.Start();
			Play.Run("tap SettingsButton");
			Assert.Contains("RealtimeToggle: Real time [x]", Shown());
			Play.Run("tap TurnBasedToggle");
			Assert.False(Globals.Instance.PrefersRealtime);

			// Resetting the engine and starting the program again means the toggle's choice must
			// come back from the saved preferences.
			Engine.Reset();
			Program.Start();
			Play.Run("tap SettingsButton");
			Assert.Contains("TurnBasedToggle: Turns [x]", Shown());
			Assert.Contains("RealtimeToggle: Real time [ ]", Shown());

			Play.Run("tap DefaultsButton");
			Assert.Contains("RealtimeToggle: Real time [x]", Shown());
		}

		[Fact]
		public void RegisteringKeepsTheNickname()
		{
			Play.Start();
			// A nickname containing a slash is refused, and the Register page stays open with an
			// error.
			Play.Run("tap RegisterButton", "type NicknameInput Bad/Name", "type PasswordInput secret", "type ConfirmPasswordInput secret", "tap SubmitButton");
			Assert.Contains("page Register", Shown());
			Assert.Contains(Shown(), line => line.StartsWith("RegisterError: The nickname must be"));

			// Only the nickname is typed again; the passwords from the first attempt are kept, and
			// success returns to Splash.
			Play.Run("type NicknameInput Fox Company", "tap SubmitButton");
			Assert.Contains("page Splash", Shown());
			Assert.Equal("Fox Company", PlayerPrefs.GetString("Nickname"));
		}

		[Fact]
		public void CreateGameSignsInFirst()
		{
			Play.Start();
			Play.Run("tap PlayButton", "tap PlayOnlineButton", "until Title: Create Game");
			Assert.Contains("page CreateGame", Shown());
			Assert.True(OpenKit.OKManager.IsCurrentUserAuthenticated());
			Assert.Equal(OpenKit.OKManager.GetCurrentUser().UserNick, Globals.Instance.LocalNickname);
			Assert.Equal(ConnectionType.Internet, Globals.Instance.ConnectionType);
		}

		[Fact]
		public void ScenarioTitlesMapBackToTheirScenarios()
		{
			// Every id below Max must survive the round trip scene name, then title, then id.
			for (ScenarioManager.ScenarioId id = ScenarioManager.ScenarioId.CrossroadsVillage; id < ScenarioManager.ScenarioId.Max; id++)
			{
				Assert.Equal(id, ScenarioManager.GetScenarioId(ScenarioManager.GetScenarioTitle(ScenarioManager.GetScenarioSceneName(id))));
			}
			// An unknown key comes back unchanged as its own text.
			Assert.Equal("NoSuchKey", LocalizationManager.Instance.GetString("NoSuchKey"));
		}
	}
}
