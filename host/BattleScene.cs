// A battle scene (<Scenario>LowQuality), made in code as the scripts look it up: the hub and its managers,
// the main camera, the NGUI tree of the battle GUI with blank placeholder art, then the battlefield and units.
using System.Linq;
using UnityEngine;
using static MenuScene;

/// <summary>
/// Build is the entry point; BuildGUI, BuildAfterActionReport and BuildElementInfo return the
/// components they add so the caller can store them, and Child and Label come from MenuScene
/// through the static using, while Button is this class's own four-argument version.
/// </summary>
public static class BattleScene
{
	// Turns (or minutes in real time) each scenario lasts.
	const int Turns = 3;

	/// <summary>
	/// The scene name goes to Units.Build, and only the exact name BootcampLowQuality adds the
	/// tutorial; any other name gets the plain battle.
	/// </summary>
	public static void Build (string scene)
	{
		// Each manager below is a component on this one hub object and is also stored in a
		// BattleGlobals field, so later code can reach it through the BattleGlobals instance.
		GameObject hub = new GameObject ("BattleGlobals");
		// Added before BattleGlobals, so that a watched or resumed game sets the sides before the players are made.
		PlaybackManager playback = hub.AddComponent<PlaybackManager> ();
		BattleGlobals battle = hub.AddComponent<BattleGlobals> ();
		battle.PlaybackManager = playback;
		// Three turns by default; BootcampScene.Build runs later in Build and overwrites this with
		// its own count.
		battle.turnsRemaining = Turns;
		battle.deploymentBorderBlueMaterial = new Material ();
		battle.deploymentBorderRedMaterial = new Material ();
		// One blank clip per RadioSnapshot.RadioMessage value, so the array is exactly as long as
		// that enum; Cast<object> is needed because Enum.GetValues returns a non-generic Array
		// that Select cannot take directly.
		battle.radioMessageClips = System.Enum.GetValues (typeof(RadioSnapshot.RadioMessage)).Cast<object> ().Select (m => new AudioClip ()).ToArray ();
		battle.waypointEditor = hub.AddComponent<WaypointEditor> ();
		battle.InputGUIChecker = hub.AddComponent<InputGUIChecker> ();
		battle.SelectionManager = hub.AddComponent<SelectionManager> ();
		battle.ScoreManager = hub.AddComponent<ScoreManager> ();
		battle.Conductor = hub.AddComponent<Conductor> ();

		// Tagged MainCamera so a lookup by that tag finds it; its AudioSource and CameraController
		// sit on the same object.
		GameObject camera = new GameObject ("Main Camera") { tag = "MainCamera" };
		camera.AddComponent<Camera> ();
		camera.AddComponent<AudioSource> ();
		battle.CameraController = camera.AddComponent<CameraController> ();

		// Besides returning the BattleGUI, BuildGUI sets battle.ErrorManager and
		// battle.ElementInfoGUI, so both are in place once it returns.
		battle.BattleGUI = BuildGUI (battle);

		// The battlefield, its buildings, zones and victory locations, and the two forces' units.
		battle.Heightfield = Units.Build (scene);
		// Runs last because the tutorial finds its units and buildings by name with
		// GameObject.Find, which can only find objects Units.Build has already made.
		if (scene == "BootcampLowQuality") BootcampScene.Build (battle);
	}

	/// <summary>
	/// The tree is NGUI, then Camera, then two panels: FixedMainUIPanel with six anchors for the
	/// fixed controls, and DynamicUIPanel with its own CenterAnchor; each widget is a named child
	/// of the anchor it belongs to.
	/// </summary>
	static BattleGUI BuildGUI (BattleGlobals battle)
	{
		GameObject root = new GameObject ("NGUI");
		root.AddComponent<UIRoot> ();
		GameObject camera = Child (root, "Camera");
		camera.AddComponent<Camera> ();
		GameObject panel = Child (camera, "FixedMainUIPanel");
		panel.AddComponent<UIPanel> ();
		GameObject lowerCenter = Anchor (panel, "LowerCenterAnchor");
		GameObject upperCenter = Anchor (panel, "UpperCenterAnchor");
		GameObject lowerRight = Anchor (panel, "LowerRightAnchor");
		GameObject upperRight = Anchor (panel, "UpperRightAnchor");
		GameObject upperLeft = Anchor (panel, "UpperLeftAnchor");
		GameObject center = Anchor (panel, "CenterAnchor");
		GameObject dynamicPanel = Child (camera, "DynamicUIPanel");
		dynamicPanel.AddComponent<UIPanel> ();
		GameObject dynamicCenter = Anchor (dynamicPanel, "CenterAnchor");
		// The victory-location sprite lives under the dynamic panel's centre anchor, not the fixed
		// one.
		Child (dynamicCenter, "VictoryLocation").AddComponent<UISprite> ();

		GameObject guiObject = Child (root, "BattleGUI");
		guiObject.AddComponent<AudioSource> ().clip = new AudioClip ();
		BattleGUI gui = guiObject.AddComponent<BattleGUI> ();
		gui.nguiCamera = camera.GetComponent<Camera> ();
		// GetComponent finds a UIAnchor here because Anchor added one to this object.
		gui.dynamicGuiCenterAnchor = dynamicCenter.GetComponent<UIAnchor> ();
		gui.disabledActionClip = new AudioClip ();
		// The dial gets a back texture and, from the loop below, eight level textures named
		// ProgressDialLevel1 to ProgressDialLevel8.
		gui.progressDialPrefab = Engine.CreatePrefab ("ProgressDial");
		Child (gui.progressDialPrefab, "ProgressDialBack").AddComponent<GUITexture> ();
		for (int i = 1; i <= 8; i++) {
			Child (gui.progressDialPrefab, "ProgressDialLevel" + i).AddComponent<GUITexture> ();
		}

		// This button is not stored on the GUI; only its name, sprite and caption identify it.
		Button (lowerCenter, "PlaybackButton", "PauseButton", "Play/Pause");
		Label (lowerCenter, "ProgressText", "");
		// Like the popup message below, the saved-game label carries a TimedDisabler with a delay
		// of 3.
		Label (lowerCenter, "SavedGameText", "Game saved").gameObject.AddComponent<TimedDisabler> ().delay = 3f;
		gui.mainPrompt = Label (lowerCenter, "MainPrompt", "Calculating the turn");
		gui.quoteText = Label (lowerCenter, "QuoteText", "");
		gui.timeSlider = Child (lowerCenter, "TimeSlider").AddComponent<UISlider> ();
		Button (upperCenter, "InfoButton", "InfoButton", "Info");
		gui.gameStatusTextLabel = Label (upperCenter, "GameStatusText", "");
		gui.timerText = Label (upperCenter, "TimerText", "");
		gui.endTurnButton = Button (lowerRight, "EndTurnButton", "EndTurnButton", "End turn");
		gui.quitButton = Button (upperLeft, "QuitButton", "QuitButton", "Quit");
		gui.compassButton = Button (upperLeft, "CompassButton", "CompassButton", "Compass");
		gui.toggleViewLockButton = Button (upperLeft, "ViewLockButton", "ViewLockButton", "View lock");
		gui.popupMessage = Label (center, "PopupMessage", "");
		gui.popupMessage.gameObject.AddComponent<TimedDisabler> ().delay = 3f;
		Label (center, "OpponentText", "");
		gui.setupTextParent = Child (center, "SetupText");
		Label (gui.setupTextParent, "SetupPrompt", "Deploy your units in your zone, then end the turn");

		// The confirm dialog is one object holding the quit, cancel and surrender buttons.
		gui.confirmDialog = Child (center, "ConfirmDialog");
		gui.quitConfirmButton = Button (gui.confirmDialog, "QuitConfirmButton", "OkButton", "Quit the battle");
		gui.quitCancelButton = Button (gui.confirmDialog, "QuitCancelButton", "CancelButton", "Cancel");
		gui.surrenderConfirmButton = Button (gui.confirmDialog, "SurrenderButton", "SurrenderButton", "Surrender");

		GameObject grid = Child (panel, "CommandButtons");
		gui.commandButtonsGrid = grid.AddComponent<UIGrid> ();
		gui.moveCommandButton = Button (grid, "MoveButton", "MoveButton", "Move");
		gui.moveFastCommandButton = Button (grid, "MoveFastButton", "MoveFastButton", "Move fast");
		gui.reverseCommandButton = Button (grid, "ReverseButton", "ReverseButton", "Reverse");
		// Reverse shows for vehicles only; the flags on the buttons below narrow each one the same
		// way.
		gui.reverseCommandButton.showOnlyForVehicles = true;
		gui.huntCommandButton = Button (grid, "HuntButton", "HuntButton", "Hunt");
		gui.targetCommandButton = Button (grid, "TargetButton", "TargetButton", "Target");
		gui.disembarkCommandButton = Button (grid, "DisembarkButton", "DisembarkButton", "Disembark");
		// The chained assignment sets both flags true on the Disembark button.
		gui.disembarkCommandButton.showOnlyWhenPassengers = gui.disembarkCommandButton.showOnlyForVehicles = true;
		gui.stopCommandButton = Button (grid, "StopButton", "StopButton", "Stop");
		gui.hideCommandButton = Button (grid, "HideButton", "HideButton", "Hide");
		// Hide and Unhide are both infantry-only and carry opposite hiding flags.
		gui.hideCommandButton.showOnlyWhenNotHiding = gui.hideCommandButton.showOnlyForInfantry = true;
		gui.unhideCommandButton = Button (grid, "UnhideButton", "UnhideButton", "Unhide");
		gui.unhideCommandButton.showOnlyWhenHiding = gui.unhideCommandButton.showOnlyForInfantry = true;
		gui.unselectCommandButton = Button (grid, "UnselectButton", "UnselectButton", "Unselect");
		// Every button gui.CommandButtons yields is deactivated, and then the grid itself, so the
		// command bar starts hidden.
		foreach (UIButtonAdapter button in gui.CommandButtons) {
			button.gameObject.SetActive (false);
		}
		grid.SetActive (false);

		// The report is built inactive under the centre anchor.
		gui.afterActionReport = BuildAfterActionReport (center);

		// The chat object takes its own AudioSource with a blank clip; its three rows are labels
		// under it, each given a separate blank material.
		GameObject chat = Child (upperRight, "Chat");
		chat.AddComponent<AudioSource> ().clip = new AudioClip ();
		ChatManager chatManager = chat.AddComponent<ChatManager> ();
		Button (upperRight, "ChatButton", "ChatButton", "Chat");
		Child (upperRight, "DesktopChatInput").AddComponent<UIInput> ();
		Label (upperRight, "SentNotification", "Sent");
		chatManager.chatRows = new[] { Label (chat, "ChatRow1", ""), Label (chat, "ChatRow2", ""), Label (chat, "ChatRow3", "") };
		foreach (UILabel row in chatManager.chatRows) {
			row.material = new Material ();
		}

		// The error manager is stored on BattleGlobals, not on the GUI, and its panel starts
		// inactive.
		GameObject error = Child (center, "Error");
		ErrorManager errorManager = error.AddComponent<ErrorManager> ();
		errorManager.errorPanel = Child (error, "ErrorPanel");
		errorManager.errorText = Label (errorManager.errorPanel, "ErrorText", "");
		errorManager.okButton = Button (errorManager.errorPanel, "ErrorOkButton", "OkButton", "OK");
		errorManager.errorPanel.SetActive (false);
		battle.ErrorManager = errorManager;

		// The info panel is also stored on BattleGlobals, which is why BuildGUI takes the battle
		// as a parameter.
		battle.ElementInfoGUI = BuildElementInfo (center);
		return gui;
	}

	/// <summary>
	/// Blue and red get matching sets of labels for objectives, casualties, tanks lost, vehicles
	/// lost and rounds fired; the whole report object is deactivated before it is returned.
	/// </summary>
	static AfterActionReport BuildAfterActionReport (GameObject parent)
	{
		GameObject go = Child (parent, "AfterActionReport");
		AfterActionReport aar = go.AddComponent<AfterActionReport> ();
		aar.insignia = Child (go, "Insignia").AddComponent<UISprite> ();
		aar.blueInsignia = Child (go, "BlueInsignia").AddComponent<UISprite> ();
		aar.redInsignia = Child (go, "RedInsignia").AddComponent<UISprite> ();
		aar.summaryText = Label (go, "Summary", "");
		aar.okButton = Button (go, "OkButton", "OkButton", "OK");
		aar.replayButton = Button (go, "ReplayButton", "ReplayButton", "Watch replay");
		aar.blueObjectiveDetailText = Label (go, "BlueObjectives", "");
		aar.blueCasualtiesText = Label (go, "BlueCasualties", "");
		aar.blueTanksLostText = Label (go, "BlueTanksLost", "");
		aar.blueVehiclesLostText = Label (go, "BlueVehiclesLost", "");
		aar.blueRoundsFiredText = Label (go, "BlueRoundsFired", "");
		aar.redObjectiveDetailText = Label (go, "RedObjectives", "");
		aar.redCasualtiesText = Label (go, "RedCasualties", "");
		aar.redTanksLostText = Label (go, "RedTanksLost", "");
		aar.redVehiclesLostText = Label (go, "RedVehiclesLost", "");
		aar.redRoundsFiredText = Label (go, "RedRoundsFired", "");
		go.SetActive (false);
		return aar;
	}

	/// <summary>
	/// Only the inner ElementInfoPanel is deactivated at the end; the ElementInfo object carrying
	/// ElementInfoGUI stays active.
	/// </summary>
	static ElementInfoGUI BuildElementInfo (GameObject parent)
	{
		GameObject go = Child (parent, "ElementInfo");
		ElementInfoGUI info = go.AddComponent<ElementInfoGUI> ();
		info.rootObject = Child (go, "ElementInfoPanel");
		GameObject p = info.rootObject;
		info.elementNameLabel = Label (p, "ElementName", "");
		info.ammo = Label (p, "Ammo", "");
		info.components = Label (p, "Components", "");
		info.fatigueLabel = Label (p, "Fatigue", "");
		info.suppressionLabel = Label (p, "Suppression", "");
		info.qualityLabel = Label (p, "Quality", "");
		info.fatigueLight = Child (p, "FatigueLight").AddComponent<UISprite> ();
		info.qualityLight = Child (p, "QualityLight").AddComponent<UISprite> ();
		info.suppressionLight = Child (p, "SuppressionLight").AddComponent<UISprite> ();
		info.portrait = Child (p, "Portrait").AddComponent<UISprite> ();
		// Enumerable.Range(1, 4) yields 1 to 4, giving four sprites named ComponentLight1 to
		// ComponentLight4.
		info.componentLights = Enumerable.Range (1, 4).Select (i => Child (p, "ComponentLight" + i).AddComponent<UISprite> ()).ToArray ();
		info.closeButton = Button (p, "InfoCloseButton", "CloseButton", "Close");
		p.SetActive (false);
		return info;
	}

	/// <summary>
	/// A named child carrying a UIAnchor; callers parent widgets to the returned object.
	/// </summary>
	static GameObject Anchor (GameObject parent, string name)
	{
		GameObject go = Child (parent, name);
		go.AddComponent<UIAnchor> ();
		return go;
	}

	// A button: its sprite, its caption (so the screen lists it under the name a user taps) and the adapter
	// that turns NGUI taps into events.
	static UIButtonAdapter Button (GameObject parent, string name, string sprite, string caption)
	{
		// Unlike MenuScene's private three-argument Button, which this class cannot reach, this
		// one also adds a UISprite with the given sprite name.
		GameObject go = Child (parent, name);
		go.AddComponent<UISprite> ().spriteName = sprite;
		go.AddComponent<UILabel> ().text = caption;
		return go.AddComponent<UIButtonAdapter> ();
	}
}
