// The menu scene (SplashGUI) and the Transition scene, made in code as the scripts look them up.
using System.Collections.Generic;
using UnityEngine;
using Elbedor;
using Page = SplashGUIGlobals.Page;

/// <summary>
/// Build makes the menu scene and BuildTransition the transition scene; Child and Label are
/// internal so the battle scenes reuse them, while Button, PageButton, Toggle, Input and Text stay
/// private.
/// </summary>
public static class MenuScene
{
	// One root object a page, named and tagged as SplashGUIGlobals looks it up.
	static readonly string[] pageTags = {
		"PageSplash", "PageSolo", "PageLan", "PageSettings", "PageNotImplemented", "PageScenario", "PageQuickBattle",
		"PageRegister", "PageLogin", "PageOnlineGameCenter", "PageFindGameCenter", "PageCreateGameCenter",
		"PageOnlineChooseNetwork", "PageCreateGame", "PageJoinOrCreate", "PageWaitForOpponent", "PageChooseForce",
		"PageReplays", "PageLoadingReplay", "PageChooseSoloOrOnline", "PagePlayTutorial", "PageJoining"
	};

	/// <summary>
	/// Ten scenarios; their order is the order of the rows on the scenario page, and their count
	/// sets the length of scenarioRows.
	/// </summary>
	static readonly ScenarioManager.ScenarioId[] scenarios = {
		ScenarioManager.ScenarioId.CrossroadsVillage, ScenarioManager.ScenarioId.RavensteinBridge, ScenarioManager.ScenarioId.MorningOfThe902nd,
		ScenarioManager.ScenarioId.UncleRedBeach, ScenarioManager.ScenarioId.PanzerAce, ScenarioManager.ScenarioId.OffTheBeach,
		ScenarioManager.ScenarioId.BattlegroupScholze, ScenarioManager.ScenarioId.Grandcamp, ScenarioManager.ScenarioId.DirectFromDetroit,
		ScenarioManager.ScenarioId.PurpleHeartHill
	};

	public static void Build ()
	{
		// The UI Root object is made inline and only its Camera child is kept; UIRoot is later
		// added to it through camera.transform.parent.
		GameObject camera = Child (new GameObject ("UI Root"), "Camera");
		Dictionary<string, GameObject> pages = new Dictionary<string, GameObject> ();
		// Each page root is a child of the camera, named and tagged with the same string, and kept
		// in the dictionary under that string for the page setup below.
		foreach (string tag in pageTags) {
			pages [tag] = Child (camera, tag);
			pages [tag].tag = tag;
		}

		// One object carries ScenarioManager, SplashGUIGlobals and AdManager; the menu's shared
		// widgets are stored on SplashGUIGlobals.
		GameObject globals = new GameObject ("SplashGUIGlobals");
		globals.AddComponent<ScenarioManager> ();
		SplashGUIGlobals menu = globals.AddComponent<SplashGUIGlobals> ();
		menu.adManager = globals.AddComponent<AdManager> ();
		menu.uiRoot = camera.transform.parent.gameObject.AddComponent<UIRoot> ();
		menu.pageSubtitle = Label (camera, "Title", "");
		// The back button gets a BoxCollider and a UISprite on top of the label and adapter that
		// Button adds.
		menu.backButton = Button (camera, "BackButton", "Back");
		menu.backButton.gameObject.AddComponent<BoxCollider> ();
		menu.backButton.gameObject.AddComponent<UISprite> ();
		GameObject error = Child (camera, "ErrorDialog");
		menu.errorDialog = error.AddComponent<ErrorDialog> ();
		menu.errorDialog.title = Label (error, "ErrorTitle", "");
		menu.errorDialog.message = Label (error, "ErrorMessage", "");
		menu.errorDialog.dismissButton = Button (error, "ErrorDismissButton", "OK");

		GameObject splash = pages ["PageSplash"];
		// Localized captions go through Text, so LocalizationManager.Instance must be set up
		// before Build runs; Ads, Leaderboards and the other plain captions skip it.
		menu.soloButton = Button (splash, "SoloButton", Text ("Solo"));
		menu.loadButton = Button (splash, "LoadButton", Text ("LoadGame"));
		menu.replaysButton = Button (splash, "ReplaysButton", Text ("WatchRecorded"));
		menu.adsButton = Button (splash, "AdsButton", "Ads");
		// PageButton ties a button to a SplashGUIGlobals page; of the splash page's page buttons
		// only the leaderboards one is also stored on the menu.
		menu.leaderboardsButton = PageButton (splash, "LeaderboardsButton", "Leaderboards", Page.Leaderboard);
		PageButton (splash, "PlayButton", Text ("Play"), Page.SoloOrOnline);
		PageButton (splash, "TutorialButton", Text ("Tutorial"), Page.PlayTutorial);
		PageButton (splash, "SettingsButton", Text ("Settings"), Page.Settings);
		PageButton (splash, "RegisterButton", Text ("Register"), Page.Register);

		GameObject play = pages ["PageChooseSoloOrOnline"];
		PageButton (play, "PlaySoloButton", Text ("Solo"), Page.Solo);
		PageButton (play, "PlayOnlineButton", Text ("PlayOnline"), Page.CreateGame);

		GameObject solo = pages ["PageSolo"];
		solo.AddComponent<SoloGUI> ();
		PageButton (solo, "ScenariosButton", "Scenarios", Page.Scenario);

		// The GUI components below sit on the page roots themselves, so each one's gameObject is
		// that root and its widgets become children of the page.
		PlayTutorialGUI tutorial = pages ["PagePlayTutorial"].AddComponent<PlayTutorialGUI> ();
		tutorial.yesButton = Button (tutorial.gameObject, "YesButton", "Yes");

		SettingsGUI settings = pages ["PageSettings"].AddComponent<SettingsGUI> ();
		// Settings uses toggle group 1 and the create-game page group 2, so ticking a style on one
		// page leaves the other page's toggles alone.
		settings.turnBasedCheckbox = Toggle (settings.gameObject, "TurnBasedToggle", Text ("Turns"), 1);
		settings.realTimeCheckbox = Toggle (settings.gameObject, "RealtimeToggle", Text ("Realtime"), 1);
		settings.defaultsButton = Button (settings.gameObject, "DefaultsButton", "Defaults");

		RegisterGUI register = pages ["PageRegister"].AddComponent<RegisterGUI> ();
		// The username field is the object named NicknameInput.
		register.usernameInput = Input (register.gameObject, "NicknameInput");
		register.passwordInput = Input (register.gameObject, "PasswordInput");
		register.confirmPasswordInput = Input (register.gameObject, "ConfirmPasswordInput");
		register.registerButton = Button (register.gameObject, "SubmitButton", Text ("Register"));
		register.errorGuiText = Label (register.gameObject, "RegisterError", "");
		// The progress object is given a sprite and starts inactive.
		register.indeterminateProgressObject = Child (register.gameObject, "RegisterProgress");
		register.indeterminateProgressObject.AddComponent<UISprite> ();
		register.indeterminateProgressObject.SetActive (false);

		ChooseForceGUI choose = pages ["PageChooseForce"].AddComponent<ChooseForceGUI> ();
		choose.force1Button = Button (choose.gameObject, "AmericanButton", "American");
		choose.force2Button = Button (choose.gameObject, "GermanButton", "German");
		choose.forceEitherButton = Button (choose.gameObject, "EitherForceButton", "Either");

		BuildScenarioPage (pages ["PageScenario"]);

		CreateGameGUI create = pages ["PageCreateGameCenter"].AddComponent<CreateGameGUI> ();
		create.turnBasedCheckbox = Toggle (create.gameObject, "CreateTurnBasedToggle", Text ("Turns"), 2);
		create.realTimeCheckbox = Toggle (create.gameObject, "CreateRealtimeToggle", Text ("Realtime"), 2);
		create.selectedStyleText = Label (create.gameObject, "SelectedStyle", "");
		create.selectedScenariosText = Label (create.gameObject, "SelectedScenarios", "");
		create.selectScenariosButton = Button (create.gameObject, "SelectScenariosButton", "Scenarios");
		create.selectAnyScenarioButton = Button (create.gameObject, "AnyScenarioButton", Text ("Any"));
		create.createButton = Button (create.gameObject, "CreateButton", Text ("CreateGame"));

		pages ["PageJoining"].AddComponent<JoiningGUI> ();

		ReplayGUI replays = pages ["PageReplays"].AddComponent<ReplayGUI> ();
		// The replays page has its own PlaybackManager, separate from the one BattleScene adds to
		// the battle hub.
		replays.gameObject.AddComponent<PlaybackManager> ();
		replays.watchButton = Button (replays.gameObject, "WatchButton", "Watch");
		replays.loadButton = Button (replays.gameObject, "ResumeButton", "Resume");
		replays.shareButton = Button (replays.gameObject, "ShareButton", "Share");
		// Five rows; each is a button with an empty caption whose own UILabel becomes whenText,
		// and its three other labels take the row number, so index 0 gives ReplayRow1 with Where1,
		// Who1 and Status1.
		replays.availableRows = new ReplayRow[5];
		for (int i = 0; i < replays.availableRows.Length; i++) {
			ReplayRow row = Button (replays.gameObject, "ReplayRow" + (i + 1), "").gameObject.AddComponent<ReplayRow> ();
			row.whenText = row.GetComponent<UILabel> ();
			row.whereText = Label (row.gameObject, "Where" + (i + 1), "");
			row.whoText = Label (row.gameObject, "Who" + (i + 1), "");
			row.statusText = Label (row.gameObject, "Status" + (i + 1), "");
			replays.availableRows [i] = row;
		}

		// Both Force components share the ForceManager object, with ids 0 and 1, and ForceManager
		// is added after them.
		GameObject forces = new GameObject ("ForceManager");
		Force american = forces.AddComponent<Force> ();
		american.id = 0;
		american.forceName = "American";
		american.spriteName = "AmericanInsignia";
		Force german = forces.AddComponent<Force> ();
		german.id = 1;
		german.forceName = "German";
		german.spriteName = "GermanInsignia";
		forces.AddComponent<ForceManager> ();

		// The social and network managers each get an object of their own, made last.
		new GameObject ("SocialManager").AddComponent<SocialManager> ();
		new GameObject ("NetworkManager").AddComponent<NetworkManager> ();
	}

	// The scenario list, the chosen scenario's description and the purchase panel for locked ones.
	static void BuildScenarioPage (GameObject page)
	{
		// Each scenario id gives a scene name through ScenarioManager, used both as the key for
		// the row's title and as its thumbnail sprite name.
		ScenarioDesc desc = page.AddComponent<ScenarioDesc> ();
		desc.scenarioRows = new ScenarioRow[scenarios.Length];
		for (int i = 0; i < scenarios.Length; i++) {
			string name = ScenarioManager.GetScenarioSceneName (scenarios [i]);
			// Concatenating an enum value with a string uses the member name, so CrossroadsVillage
			// gives the objects CrossroadsVillageRow and CrossroadsVillageDescription.
			ScenarioRow row = Button (page, scenarios [i] + "Row", ScenarioManager.GetScenarioTitle (name)).gameObject.AddComponent<ScenarioRow> ();
			row.scenarioId = scenarios [i];
			row.thumbnailSpriteName = name;
			// The title label is the one Button put on the row object itself, not a child.
			row.scenarioName = row.GetComponent<UILabel> ();
			row.scenarioDescription = Label (row.gameObject, scenarios [i] + "Description", "");
			desc.scenarioRows [i] = row;
		}
		desc.thumbnailSprite = Child (page, "Thumbnail").AddComponent<UISprite> ();
		GameObject descPanel = Child (page, "DescPanel");
		// DescPanel holds both the UIPanel and the UIScrollView for the description.
		desc.descPanel = descPanel.AddComponent<UIPanel> ();
		desc.descPanelScrollView = descPanel.AddComponent<UIScrollView> ();
		desc.playButton = Button (page, "PlayScenarioButton", Text ("Play"));

		// The purchase panel's widgets are children of it, and the panel starts inactive.
		GameObject panel = Child (page, "PurchasePanel");
		desc.notPurchasedPanel = panel.AddComponent<UIPanel> ();
		desc.purchaseLabel = Label (panel, "PurchaseLabel", "");
		desc.purchaseButton = Button (panel, "PurchaseButton", "Buy");
		desc.restoreButton = Button (panel, "RestoreButton", "Restore purchases");
		desc.dismissPurchasePanelButton = Button (panel, "DismissPurchaseButton", "Not now");
		panel.SetActive (false);
	}

	// The scene between the menu and a battle: its transitioner loads the battle and fills the progress sprite.
	public static void BuildTransition ()
	{
		// Only the transitioner and its LoadProgress sprite child are made here.
		GameObject transition = new GameObject ("SceneTransitioner");
		transition.AddComponent<SceneTransitioner> ();
		Child (transition, "LoadProgress").AddComponent<UISprite> ();
	}

	static string Text (string key)
	{
		// Looks the key up through LocalizationManager.Instance and returns whatever string
		// GetString gives.
		return LocalizationManager.Instance.GetString (key);
	}

	// Also the battle scenes' way to make a named child and a label.
	internal static GameObject Child (GameObject parent, string name)
	{
		// The child is parented through the transforms; names need not be unique, since nothing
		// here checks them.
		GameObject go = new GameObject (name);
		go.transform.parent = parent.transform;
		return go;
	}

	internal static UILabel Label (GameObject parent, string name, string text)
	{
		// Makes a named child with a UILabel and sets its text; an empty string gives a label with
		// no text.
		UILabel label = Child (parent, name).AddComponent<UILabel> ();
		label.text = text;
		return label;
	}

	// A button that shows its text on itself, so the screen lists it under the name a user taps.
	static UIButtonAdapter Button (GameObject parent, string name, string text)
	{
		// Unlike BattleScene's Button, this adds no sprite; the caption text is the only visible
		// part.
		GameObject go = Child (parent, name);
		go.AddComponent<UILabel> ().text = text;
		return go.AddComponent<UIButtonAdapter> ();
	}

	static PageButton PageButton (GameObject parent, string name, string text, Page page)
	{
		// Builds the plain button first, then adds the PageButton component on the same object and
		// sets which page it names.
		PageButton button = Button (parent, name, text).gameObject.AddComponent<PageButton> ();
		button.page = page;
		return button;
	}

	// A page's two style toggles share a group, so ticking one clears the other.
	static UIToggle Toggle (GameObject parent, string name, string text, int group)
	{
		// The label and the button adapter sit on the toggle's own object, not on children.
		UIToggle toggle = Child (parent, name).AddComponent<UIToggle> ();
		toggle.group = group;
		toggle.gameObject.AddComponent<UILabel> ().text = text;
		toggle.gameObject.AddComponent<UIButtonAdapter> ();
		return toggle;
	}

	static UIInput Input (GameObject parent, string name)
	{
		// A named child with only a UIInput.
		return Child (parent, name).AddComponent<UIInput> ();
	}
}
