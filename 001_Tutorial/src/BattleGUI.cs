/*
 * Runs the battle screen's heads-up display. On its first frame it finds and wires the NGUI
 * buttons, slider and labels, builds a nine-part progress dial, and subscribes to phase changes
 * and, in networked games, to calculation-progress and after-action-report messages. Each frame
 * Update reads the shared BattleGlobals and Globals singletons to decide which buttons show, which
 * sprite the end-turn button uses, what the turn timer reads, how far the dial is lit, when a
 * loading quote is due and how loud the ambient loop plays. The phase-change handler refills the
 * timeout state, Update counts it down, and Update advances the phase once it expires.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

public class BattleGUI : MonoBehaviour
{
	/// <summary>
	/// Seconds each timed phase gets. The phase-change handler restores phaseTimeRemaining to this
	/// value when Calculation or WaitingForNetwork begins, and Update counts it down from there.
	/// </summary>
	public const float TurnTimeAllowed = 3 * 60;		// 3 minutes

	/// <summary>
	/// Instantiated once in Start. Its children are then found by the paths
	/// ProgressDialDisplay/ProgressDialBack and ProgressDialDisplay/ProgressDialLevel1 to Level8,
	/// so the prefab must carry those names.
	/// </summary>
	public GameObject progressDialPrefab;
	
	// Public GUI elements
	
	public UISlider timeSlider;								// For realtime playback
	public UIButtonAdapter quitButton;						// Used to quit current game (must confirm again)
	public UIButtonAdapter endTurnButton;					// End turn button
	public UIButtonAdapter toggleViewLockButton;
	public UIButtonAdapter infoButton;												// Not visible by default, but does get activated by clicking on elements to show detail
	public UIButtonAdapter compassButton;											// Snaps camera to camera center
	public UIButtonAdapter playbackButton;											// Pause/play playback
	
	/// <summary>
	/// Cached in Start from the end-turn button's child. Update sets its spriteName each frame to
	/// EndTurnButton, PauseButton or UnselectButton, depending on the phase.
	/// </summary>
	private UISprite endTurnButtonSprite;

	// Command buttons - these all are hidden by default and are made visible when an element is selected
	public UIButtonAdapter moveCommandButton;
	public UIButtonAdapter moveFastCommandButton;
	public UIButtonAdapter reverseCommandButton;
	public UIButtonAdapter huntCommandButton;
	public UIButtonAdapter targetCommandButton;
	public UIButtonAdapter disembarkCommandButton;
	public UIButtonAdapter stopCommandButton;
	public UIButtonAdapter hideCommandButton;
	public UIButtonAdapter unhideCommandButton;
	public UIButtonAdapter unselectCommandButton;
	/// <summary>
	/// Update hides this grid whenever nothing is selected.
	/// </summary>
	public UIGrid commandButtonsGrid;

	public Camera nguiCamera;
	public UIAnchor dynamicGuiCenterAnchor;
	
	public GameObject setupTextParent;
	public UILabel gameStatusTextLabel;
	
	public AfterActionReport afterActionReport;
	public UIButtonAdapter quitConfirmButton;
	public UIButtonAdapter quitCancelButton;
	public UIButtonAdapter surrenderConfirmButton;
	public GameObject confirmDialog;
	public AudioClip disabledActionClip;					// When the user tries an action that is disabled play this error sound

	/// <summary>
	/// Flipped by the playback button's tap handler, which also swaps that button's sprite to
	/// match.
	/// </summary>
	public bool isPlaybackPaused = false;
	public UILabel popupMessage;

	/// <summary>
	/// Index 0 is the dial background. Indices 1 to 8 are the lights, and each light covers one
	/// eighth of the progress range.
	/// </summary>
	private GameObject[] progressLevels;					// Array of progress dial XRFXs that indicate the calculation completion state
	/// <summary>
	/// The target is 0 during Playback or Realtime and 1 in every other phase. ambientVolumeVel is
	/// the velocity that Mathf.SmoothDamp carries from one frame to the next.
	/// </summary>
	private float targetAmbientVolume = 0f;
	private float ambientVolumeVel = 0;

	/// <summary>
	/// Set the first time an after-action report opens, whether from the network message or from
	/// Update when turns run out. This makes the report open only once per battle.
	/// </summary>
	private bool hasShownAAR = false;

	List<string> quotes = new List<string>();
	/// <summary>
	/// Time.time of the last quote change. Update sets it to five seconds in the past whenever
	/// quotes are hidden.
	/// </summary>
	private float previousQuoteChangeTime = 0.0f;

	/// <summary>
	/// Element the view-lock button falls back to when nothing is selected. OfferViewLock sets it,
	/// and every phase change clears it.
	/// </summary>
	private Element offeredViewLockElement;

	public UILabel mainPrompt;
	public UILabel quoteText;
	private UILabel progressPrompt;
	public UILabel timerText;
	
	private GameObject savedGameTextObject;

	/// <summary>
	/// Anchors are forced on so NGUI repositions the layout every frame while the scene starts.
	/// Start turns them back off after two seconds.
	/// </summary>
	void Awake()
	{
		useGUILayout = false;
		// While this is false, a tap on end turn only plays the disabled-action sound.
		IsEndTurnEnabled = true;

		// Turn on all Anchors so they position the GUI while the scene starts up
		foreach (UIAnchor anchor in FindObjectsOfType(typeof(UIAnchor)))
		{
			anchor.runOnlyOnce = false;
			anchor.enabled = true;
		}
	}
	
	private UISprite toggleViewLockSprite;
	private UISprite victoryLocationSprite;
	/// <summary>
	/// Phase seen by the previous Update. It lets the non-calculation cleanup branch run only on
	/// the first frame of a new phase. It starts as Unknown, so the first Update counts as a
	/// change.
	/// </summary>
	private BattleGlobals.Phase previousHandledPhase = BattleGlobals.Phase.Unknown;

	/// <summary>
	/// Runs as a coroutine: all wiring happens on the first frame, then it waits two seconds before
	/// freezing the anchors.
	/// </summary>
	IEnumerator Start ()
	{
		// A reference assigned in the inspector is kept. The scene-path lookup is used only when
		// the field is empty.
		if(playbackButton == null)
		{
			playbackButton = GameObject.Find("NGUI/Camera/FixedMainUIPanel/LowerCenterAnchor/PlaybackButton").GetComponent<UIButtonAdapter>();
		}
		
		playbackButtonSprite = playbackButton.GetComponentInChildren<UISprite>();
		
		if(infoButton == null)
		{
			infoButton = GameObject.Find("NGUI/Camera/FixedMainUIPanel/UpperCenterAnchor/InfoButton").GetComponent<UIButtonAdapter>();
		}

		// While paused the button shows the EndTurnButton sprite, and while playing it shows
		// PauseButton.
		playbackButton.OnButtonTapped += delegate() {
			isPlaybackPaused = !isPlaybackPaused;

			// Change sprite based on paused state
			if(isPlaybackPaused)
			{
				playbackButtonSprite.spriteName = "EndTurnButton";
			}
			else
			{
				playbackButtonSprite.spriteName = "PauseButton";
			}
		};
		
		// Unlike the other buttons, the end-turn button is always looked up by path, replacing any
		// inspector value.
		endTurnButton = GameObject.Find("NGUI/Camera/FixedMainUIPanel/LowerRightAnchor/EndTurnButton").GetComponent<UIButtonAdapter>();
		endTurnButtonSprite = endTurnButton.gameObject.GetComponentInChildren<UISprite>();
		
		if (popupMessage == null)
		{
			popupMessage = GameObject.Find ("NGUI/Camera/FixedMainUIPanel/CenterAnchor/PopupMessage").GetComponent<UILabel>();
		}
		popupMessage.gameObject.SetActive (false);
		toggleViewLockSprite = toggleViewLockButton.GetComponentInChildren<UISprite>();

		// Moving the slider writes the playback time back through HandleTimeSliderChange. During
		// Playback, Update moves the slider to match the current playback time.
		EventDelegate.Add(timeSlider.onChange, HandleTimeSliderChange);
		quoteText.text = string.Empty;

		// The instance is renamed so that the ProgressDialDisplay/... paths below resolve to it.
		GameObject progressDial = (GameObject) Instantiate (progressDialPrefab);
		progressDial.name = "ProgressDialDisplay";
		
		progressLevels = new GameObject[9];
		progressLevels[0] = GameObject.Find("ProgressDialDisplay/ProgressDialBack");
		progressLevels[1] = GameObject.Find("ProgressDialDisplay/ProgressDialLevel1");
		progressLevels[2] = GameObject.Find("ProgressDialDisplay/ProgressDialLevel2");
		progressLevels[3] = GameObject.Find("ProgressDialDisplay/ProgressDialLevel3");
		progressLevels[4] = GameObject.Find("ProgressDialDisplay/ProgressDialLevel4");
		progressLevels[5] = GameObject.Find("ProgressDialDisplay/ProgressDialLevel5");
		progressLevels[6] = GameObject.Find("ProgressDialDisplay/ProgressDialLevel6");
		progressLevels[7] = GameObject.Find("ProgressDialDisplay/ProgressDialLevel7");
		progressLevels[8] = GameObject.Find("ProgressDialDisplay/ProgressDialLevel8");
		
		victoryLocationSprite = GameObject.Find("NGUI/Camera/DynamicUIPanel/CenterAnchor/VictoryLocation").GetComponent<UISprite>();
		
		// Handlers are registered only for networked games. A local game never receives
		// calculation progress or after-action-report messages.
		if (Globals.Instance.ConnectionType != CombatMissionCommon.ConnectionType.None)
		{
			NetworkManager.Instance.Network.AddMessageHandler(typeof(CalculationMessage), HandleCalculationMessage);
			NetworkManager.Instance.Network.AddMessageHandler(typeof(AARMessage), HandleAfterActionReportMessage);
		}
		
		progressPrompt = GameObject.Find ("NGUI/Camera/FixedMainUIPanel/LowerCenterAnchor/ProgressText").GetComponent<UILabel>();
		savedGameTextObject = GameObject.Find ("NGUI/Camera/FixedMainUIPanel/LowerCenterAnchor/SavedGameText");
		savedGameTextObject.SetActive (false);

		confirmDialog.SetActive (false);
		afterActionReport.gameObject.SetActive (false);
		gameStatusTextLabel.gameObject.SetActive(false);
		timerText.text = string.Empty;
		
		setupTextParent.SetActive (false);
		
		GameObject opponentText = GameObject.Find ("NGUI/Camera/FixedMainUIPanel/CenterAnchor/OpponentText");
		// Local games hide the opponent label. Networked games fill it with the localized label
		// and the opponent's nickname on a second line.
		if (Globals.Instance.ConnectionType == CombatMissionCommon.ConnectionType.None)
		{
			opponentText.gameObject.SetActive (false);
		}
		else
		{
			string opponentString = LocalizationManager.Instance.GetString("YourOpponentLabel") + "\n" + BattleGlobals.Instance.OpponentPlayer.Nickname;
		    opponentText.GetComponent<UILabel>().text = opponentString;
		}

		timerText.gameObject.SetActive(false);


		// The checks run in order: disabled, then intro still playing, then phase. A tap during
		// the intro only speeds the intro up and does not advance the phase.
		endTurnButton.OnButtonTapped += () => {
			if(!IsEndTurnEnabled)
			{
				NotifyDisabledAction();
				return;
			}

			// If the intro animation is still playing, fast forward it
			if(!BattleGlobals.Instance.CameraController.HasFinishedIntro)
			{
				BattleGlobals.Instance.CameraController.SpeedupIntro();
				return;
			}

			// If in playing realtime, the play/pause button pauses the playback
			if(BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime)
			{
				BattleGlobals.Instance.ToggleRealtimePause();
				// When either dead-reckoning flag is set, the pause toggle is also sent over the
				// network as a PauseMessage.
				if(Globals.Instance.ShouldDeadReckon || Globals.Instance.ShouldSendDeadReckon)
				{
					NetworkManager.Instance.Network.SendMessage(new PauseMessage());
				}
			}
			else
			{
				// The sprite is set to PauseButton before the phase advances. Update then
				// reassigns it from the new phase on following frames.
				UISprite buttonSprite = endTurnButton.gameObject.GetComponentInChildren<UISprite>();
				buttonSprite.spriteName = "PauseButton";

				BattleGlobals.Instance.AdvancePhase();
			}
		};

		// Every dial part starts hidden. Update shows the parts only while a calculation is
		// running.
		foreach (GameObject progressLevel in progressLevels)
		{
			progressLevel.SetActive(false);
		}

		mainPrompt.gameObject.SetActive(false);
		progressPrompt.gameObject.SetActive(false);
		quitButton.OnButtonTapped += HandleQuitTapped;

		if (quitConfirmButton != null)
		{
			quitConfirmButton.OnButtonTapped += HandleQuitConfirmTapped;
		}
		if (quitCancelButton != null)
		{
			quitCancelButton.OnButtonTapped += HandleQuitCancelTapped;
		}
		if (surrenderConfirmButton != null)
		{
			surrenderConfirmButton.OnButtonTapped += HandleSurrenderTapped;
		}

		// Runs on each phase change. It reads CurrentPhase directly rather than the phase
		// argument.
		BattleGlobals.Instance.OnPhaseChanged += delegate(BattleGlobals.Phase phase)
		{
			if (BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Setup)
			{
				setupTextParent.SetActive (false);
			}
			
			offeredViewLockElement = null;
			
			// If we're switching to the playback phase in a local game, then we've saved the game, so show the message about that
			
			if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback && Globals.Instance.ConnectionType == CombatMissionCommon.ConnectionType.None && Globals.Instance.ReplayFilename == null)
			{
				savedGameTextObject.SetActive (true);
			}

			if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Calculation || BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.WaitingForNetwork)
			{
				// Each Calculation or WaitingForNetwork phase clears the timeout and refills the
				// timer. The countdown for the next timed phase therefore starts from the full
				// three minutes.
				isTimedOut = false;
				phaseTimeRemaining = TurnTimeAllowed;
			}

			// In networked games the timer label is shown in Setup and Playback and hidden in
			// Calculation and WaitingForNetwork. Other phases leave it as it was.
			if(Globals.Instance.ConnectionType != CombatMissionCommon.ConnectionType.None &&
				(BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup || BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback))
			{
				timerText.gameObject.SetActive(true);
			}
			else if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Calculation || BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.WaitingForNetwork)
			{
				timerText.gameObject.SetActive(false);
			}
			
			// In Setup and Orders the status label shows one of three texts. If the opponent has
			// not asked to surrender and more than one turn remains, it shows a count, e.g.
			// turnsRemaining 5 formats TurnsRemaining (or MinutesRemaining in realtime) with 5. At
			// exactly one turn it shows LastTurn. Otherwise it shows GameOver.
			if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup || BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders)
			{
				gameStatusTextLabel.gameObject.SetActive(true);
				if(!BattleGlobals.Instance.OpponentPlayer.WantsSurrender && BattleGlobals.Instance.turnsRemaining > 1)
				{
					
					if (Globals.Instance.IsRealtime)
					{
						string statusText = string.Format (LocalizationManager.Instance.GetString ("MinutesRemaining"), BattleGlobals.Instance.turnsRemaining);
						if (BattleGlobals.Instance.HaveReinforcementsArrivedThisTurn)
						{
							statusText += "\n\nReinforcements have arrived";
						}

						gameStatusTextLabel.text = statusText;
					}
					else
					{
						string statusText = string.Format (LocalizationManager.Instance.GetString ("TurnsRemaining"), BattleGlobals.Instance.turnsRemaining);
						if (BattleGlobals.Instance.HaveReinforcementsArrivedThisTurn)
						{
							statusText += "\n\n" + LocalizationManager.Instance.GetString ("ReinforcementsArrived");
						}
						
						gameStatusTextLabel.text = statusText;
					}
				}
				else if(!BattleGlobals.Instance.OpponentPlayer.WantsSurrender && BattleGlobals.Instance.turnsRemaining == 1)
				{
					gameStatusTextLabel.gameObject.SetActive(true);
					gameStatusTextLabel.text = LocalizationManager.Instance.GetString("LastTurn");
				}
				else
				{
					gameStatusTextLabel.gameObject.SetActive(true);
					string statusText = LocalizationManager.Instance.GetString("GameOver");
					
					// The local player is checked first, so if both sides surrendered the text
					// reports the local surrender.
					if(BattleGlobals.Instance.LocalPlayer.HasSurrendered || BattleGlobals.Instance.LocalPlayer.WantsSurrender)
					{
						statusText = statusText + " - " + LocalizationManager.Instance.GetString("YouSurrendered");
					}
					else if(BattleGlobals.Instance.OpponentPlayer.HasSurrendered || BattleGlobals.Instance.OpponentPlayer.WantsSurrender)
					{
						statusText = statusText + " - " + string.Format(LocalizationManager.Instance.GetString("OpponentSurrendered"), BattleGlobals.Instance.OpponentPlayer.Nickname);
					}
					
					gameStatusTextLabel.text = statusText;
				}
			}
			else
			{
				gameStatusTextLabel.gameObject.SetActive(false);
			}
		};

		toggleViewLockButton.OnButtonTapped += () => {
			HandleViewLockTapped();
		};

		BattleGlobals.Instance.IsVerboseDisplay = true; 

		infoButton.OnButtonTapped += () => {
		};
		
		
		// Quotes are loaded once here and reused for every calculation phase.
		LoadQuotes();

		// The anchors keep repositioning during this wait and are frozen afterwards.
		yield return new WaitForSeconds (2.0f);

		foreach (UIAnchor anchor in FindObjectsOfType(typeof(UIAnchor)))
		{
			anchor.runOnlyOnce = true;
			anchor.enabled = false;
		}
	}

	/// <summary>
	/// Switching the object off and on makes its components run OnDisable and OnEnable again, even
	/// when the popup is already showing.
	/// </summary>
	public void ShowPopupMessage(string text)
	{
		popupMessage.gameObject.SetActive (false);
		popupMessage.gameObject.SetActive (true);
		popupMessage.text = text;
	}

	public UISprite VictoryLocationSprite
	{
		get
		{
			return victoryLocationSprite;
		}
	}
	
	/// <summary>
	/// Yields the ten command buttons in a fixed order, lazily, on each enumeration.
	/// </summary>
	public IEnumerable<UIButtonAdapter> CommandButtons
	{
		get
		{
			yield return moveCommandButton;
			yield return moveFastCommandButton;
			yield return reverseCommandButton;
			yield return huntCommandButton;
			yield return targetCommandButton;
			yield return disembarkCommandButton;
			yield return stopCommandButton;
			yield return hideCommandButton;
			yield return unhideCommandButton;
			yield return unselectCommandButton;
			
		}
	}
	
	/// <summary>
	/// The setup text appears after the intro only in a live battle, never in a replay or a
	/// tutorial.
	/// </summary>
	public void HandleIntroComplete()
	{
		if (Globals.Instance.ReplayFilename == null && !Globals.Instance.IsTutorial)
		{
			setupTextParent.SetActive (true);
		}
	}
	
	/// <summary>
	/// Priority order: unlock if already locked, else lock on the current selection, else lock on
	/// the offered element. With none of these, the tap does nothing.
	/// </summary>
	private void HandleViewLockTapped()
	{
		// If we are currently view locked, unlock the view
		if (BattleGlobals.Instance.CameraController.IsViewLocked)
		{
			BattleGlobals.Instance.CameraController.UnlockView();
		}
		// If somebody is selected (and we are not view locked), lock onto the selected element
		else if (BattleGlobals.Instance.SelectionManager.NumSelected > 0)
		{
			BattleGlobals.Instance.CameraController.LockView(BattleGlobals.Instance.SelectionManager.GetSelectedElement());
		}
		// Otherwise, if the offeredViewLockElement is not null, lock onto that
		else if (offeredViewLockElement != null)
		{
			BattleGlobals.Instance.CameraController.LockView(offeredViewLockElement);
		}
	}

	public bool HasShownAAR
	{
		get
		{
			return hasShownAAR;
		}
	}

	/// <summary>
	/// Only the first report message is acted on. The report is shown before it is filled from the
	/// message.
	/// </summary>
	void HandleAfterActionReportMessage (NetworkMessage msg)
	{
		if (!hasShownAAR)
		{
			afterActionReport.Show();

			afterActionReport.Populate((AARMessage)msg);

			hasShownAAR = true;
		}
	}
	
	/// <summary>
	/// Looks for a Resources text asset named "Quotes_" plus the SystemLanguage name, e.g.
	/// Quotes_French, and falls back to Quotes_English.
	/// </summary>
	void LoadQuotes()
	{
		SystemLanguage systemLang = Application.systemLanguage;
		
		// Try and load the quotes
		TextAsset loadedQuoteFile = Resources.Load("Quotes_" + systemLang) as TextAsset;
		if (loadedQuoteFile == null)
		{
			loadedQuoteFile = Resources.Load("Quotes_English") as TextAsset;
			if (loadedQuoteFile == null)
			{
				Debug.LogError("Failed to find required English quotes resources!");
			}
		}
		
		// Each non-empty line of the asset becomes one quote.
		quotes = loadedQuoteFile.text.Split (new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries).ToList ();
		
		for (int i = 0; i < quotes.Count; i++)
		{
			string quote = quotes[i];
			string attribution = string.Empty;
			// For "Text -- Name", the part before "--" is wrapped at 50, and "-- Name" is appended
			// after a blank line. A line that starts with "--" gives dashIndex 0, so it is wrapped
			// whole with no attribution.
			int dashIndex = quote.IndexOf("--");
			if (dashIndex > 0)
			{
				quote = quote.Substring(0, dashIndex).WordWrap(50);
				attribution = quotes[i].Substring(dashIndex);
			}
			else
			{
				quote = quotes[i].WordWrap(50);
			}

			quotes[i] = quote;
			
			if (attribution.Length > 0)
			{
				quotes[i] = quotes[i] + "\n\n" + attribution;
			}
		}
		
		loadedQuoteFile = null;
	}


	/// <summary>
	/// Set by Update when the countdown reaches zero outside a tutorial. In a turn-based game,
	/// Update calls AdvancePhase on each frame while it stays true, until the phase handler or game
	/// over clears it.
	/// </summary>
	private bool isTimedOut = false;

	/// <summary>
	/// Seconds left in the current timed phase. The phase handler refills it, and Update counts it
	/// down or copies it from BattleGlobals.
	/// </summary>
	float phaseTimeRemaining = TurnTimeAllowed;
	private UISprite playbackButtonSprite;

	/// <summary>
	/// A new quote is picked every 12 seconds, or every 2 seconds in the editor.
	/// </summary>
	private void UpdateQuoteText()
	{
		float delayForNewQuote = 12.0f;
		
		// Don't have quotes rolling past when you do it in the editor
		if (UnityEngine.Application.isEditor)
		{
			delayForNewQuote = 2.0f;
		}
		if (Time.time - previousQuoteChangeTime >= delayForNewQuote)
		{
			previousQuoteChangeTime = Time.time;
			// Starting at Count forces at least one draw. The loop draws again if Random.value
			// returns exactly 1.0, which would make the index equal Count. With 20 quotes, a value
			// of 0.37 gives index 7.
			int quoteIndex = quotes.Count;
			while (quoteIndex >= quotes.Count)
			{
				quoteIndex = (int)(Random.value * quotes.Count);
			}
			quoteText.text = quotes[quoteIndex];

			quoteText.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The offer lasts only until the next phase change, which clears it.
	/// </summary>
	public void OfferViewLock(Element element)
	{
		offeredViewLockElement = element;
	}
	
	/// <summary>
	/// Realtime games always run the timer. Networked turn-based games run it in Setup, Orders and
	/// Playback until the game is over. Local turn-based games never run it.
	/// </summary>
	public bool IsTimerActive
	{
		get
		{
			bool result = false;
			
			if(Globals.Instance.IsRealtime || (Globals.Instance.ConnectionType != CombatMissionCommon.ConnectionType.None && !BattleGlobals.Instance.IsGameOver))
			{
				if(Globals.Instance.IsRealtime)
				{
					result = true;
				}
				else
				{
					result = BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup || 
						BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback || 
						BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders;
				}
			}
			
			return result;
		}
	}

	/// <summary>
	/// -1 means no progress has arrived. Update resets it to -1 when a networked game leaves
	/// WaitingForNetwork, and the dial compares it against thresholds from 0 to 1.
	/// </summary>
	private float networkCalculationProgress = -1;
	
	void HandleCalculationMessage (NetworkMessage msg)
	{
		networkCalculationProgress  = ((CalculationMessage)msg).Progress;
	}
	
	public float NetworkCalculationProgress
	{
		get
		{
			return networkCalculationProgress;
		}
	}

	public AfterActionReport AAR
	{
		get
		{
			return afterActionReport;
		}
	}

	/// <summary>
	/// Update recomputes every visibility and sprite from the globals on each frame, so UI state
	/// set elsewhere can be overridden one frame later.
	/// </summary>
	void Update ()
	{
		// Handle pausing and unpausing
		if(BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime && BattleGlobals.Instance.IsRealTimePaused)
		{
			if(endTurnButtonSprite.spriteName != "EndTurnButton")
			{
				endTurnButtonSprite.spriteName = "EndTurnButton";
			}
		}
		else
		{
			// Turn-based Orders shows EndTurnButton and Playback shows UnselectButton. Any other
			// phase after the intro, except Setup, shows PauseButton.
			if (!Globals.Instance.IsRealtime && BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders)
			{
				endTurnButtonSprite.spriteName = "EndTurnButton";
			}
			else if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback)
			{
				endTurnButtonSprite.spriteName = "UnselectButton";
			}
			else if (BattleGlobals.Instance.CameraController != null && BattleGlobals.Instance.CameraController.HasFinishedIntro && BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Setup && endTurnButtonSprite.spriteName != "PauseButton")
			{
				endTurnButtonSprite.spriteName = "PauseButton";
			}
			
			// This visibility is updated only while realtime is not paused.
			playbackButton.gameObject.SetActive (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback);
		}

		if(BattleGlobals.Instance.SelectionManager.NumSelected == 0 && commandButtonsGrid.gameObject.activeInHierarchy)
		{
			commandButtonsGrid.gameObject.SetActive(false);
		}
		
		// Escape opens the quit dialog, just as the quit button does.
		if (Input.GetKeyUp (KeyCode.Escape))
		{
			HandleQuitTapped();
		}
		
		if (BattleGlobals.Instance.IsGameOver)
		{
			isTimedOut = false;
		}
		
		if (isTimedOut && !Globals.Instance.IsRealtime)
		{
			BattleGlobals.Instance.AdvancePhase();
		}
		
		if (IsTimerActive)
		{
			if (Globals.Instance.IsRealtime && !timerText.gameObject.activeSelf)
			{
				timerText.gameObject.SetActive (true);
			}

			// During a realtime battle the remaining time comes from BattleGlobals. Otherwise it
			// is counted down by frame time.
			if(Globals.Instance.IsRealtime && BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime)
			{
				phaseTimeRemaining = BattleGlobals.Instance.TimeRemaining;
			}
			else
			{
				phaseTimeRemaining -= Time.deltaTime;
			}
			
			if (phaseTimeRemaining <= 0 && !Globals.Instance.IsTutorial)
			{
				isTimedOut = true;
			}
			else
			{
				// 135.7 seconds gives minutes 2 and seconds 15, shown as "2:15". 42.3 seconds has
				// minutes 0 and is shown as "42".
				int minutes = Mathf.FloorToInt (phaseTimeRemaining / 60);
				int seconds = (int)(phaseTimeRemaining - minutes * 60f);

				if (minutes < 1)
				{
					timerText.text = string.Format ("{0:00}", seconds);
				}
				else
				{
					timerText.text = string.Format ("{0:0}:{1:00}", minutes, seconds);
				}
			}
		}
		
		// Calculation hides the view-lock button. Otherwise, a locked view shows it as
		// UnlockButton, having nothing to lock onto hides it, and having a selection or an offered
		// element shows ViewLockButton.
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Calculation)
		{
			if (toggleViewLockButton.gameObject.activeInHierarchy == true)
			{
				toggleViewLockButton.gameObject.SetActive(false);
			}
		}
		else
		{
			if (BattleGlobals.Instance.CameraController.IsViewLocked)
			{
				if (toggleViewLockButton.gameObject.activeInHierarchy == false)
				{
					toggleViewLockButton.gameObject.SetActive(true);
				}
				if (toggleViewLockSprite.spriteName != "UnlockButton")
				{
					toggleViewLockSprite.spriteName = "UnlockButton";
				}
			}
			else if (BattleGlobals.Instance.SelectionManager.NumSelected == 0 && offeredViewLockElement == null)
			{
				if (toggleViewLockButton.gameObject.activeInHierarchy == true)
				{
					toggleViewLockButton.gameObject.SetActive(false);
				}
			}
			else
			{
				if (toggleViewLockButton.gameObject.activeInHierarchy == false)
				{
					toggleViewLockButton.gameObject.SetActive(true);
				}
				if (toggleViewLockSprite.spriteName != "ViewLockButton")
				{
					toggleViewLockSprite.spriteName = "ViewLockButton";
				}
			}
		}

		// Quotes roll during Calculation, and during WaitingForNetwork once network progress is
		// above 0.
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Calculation ||
			(BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.WaitingForNetwork && networkCalculationProgress > 0))
		{
			UpdateQuoteText();
		}
		else
		{
			quoteText.gameObject.SetActive(false);
			// Backdating by five seconds makes the first quote appear 7 seconds (12 − 5) into the
			// next calculation, or at once in the editor, where the interval is 2.
			previousQuoteChangeTime = Time.time-5.0f;
		}
		
		// The surrender button is hidden once turns run out or outside Orders and Realtime.
		// HandleQuitTapped shows it again.
		if (BattleGlobals.Instance.turnsRemaining == 0 || (BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Orders && BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Realtime))
		{
			if (surrenderConfirmButton.gameObject.activeInHierarchy == true)
			{
				surrenderConfirmButton.gameObject.SetActive(false);
			}
		}
		
		// When turns reach zero, a local game or the host opens the report itself. A client waits
		// for the AARMessage instead.
		if (BattleGlobals.Instance.turnsRemaining == 0)
		{
			if (!hasShownAAR)
			{
				if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders || BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime)
				{
					if (Globals.Instance.ConnectionType == CombatMissionCommon.ConnectionType.None || Globals.Instance.IsHost)
					{
						afterActionReport.Show();
						hasShownAAR = true;
					}
				}
			}
		}
		
		targetAmbientVolume = BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback || BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime ? 0.0f : 1.0f;
		// SmoothDamp with a 5 second smoothing time fades the ambient loop in and out rather than
		// cutting it.
		audio.volume = Mathf.SmoothDamp (audio.volume, targetAmbientVolume, ref ambientVolumeVel, 5.0f);
		bool rainPlaying = audio.volume > 0.05f;
		// When the loop comes back on, it resumes from a random point in the clip.
		if (rainPlaying && audio.enabled == false)
		{
			audio.time = Random.value * audio.clip.length;
		}
		// The audio component stays disabled while the volume is at or below 0.05.
		audio.enabled = audio.volume > 0.05f;
		
		// True in the interactive phases, and also for a networked client after game over, so that
		// client keeps its controls.
		bool guiElementsEnabled = 
			BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup ||
				BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders ||
				BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback ||
				BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime ||
				BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.WaitingForNetwork ||
				(Globals.Instance.ConnectionType != CombatMissionCommon.ConnectionType.None && !Globals.Instance.IsHost && BattleGlobals.Instance.IsGameOver);
		
		bool compassEnabled = guiElementsEnabled && 
			BattleGlobals.Instance.CameraController.HasFinishedIntro && 
			!BattleGlobals.Instance.CameraController.IsPrompting && 
			BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Playback;
		if (compassEnabled != compassButton.gameObject.activeInHierarchy)
		{
			compassButton.gameObject.SetActive(compassEnabled);
		}
		
		bool quitEnabled = guiElementsEnabled && 
			!afterActionReport.IsVisible  && 
			BattleGlobals.Instance.ElementInfoGUI.Element == null;
		if (quitEnabled != quitButton.gameObject.activeInHierarchy)
		{
			quitButton.gameObject.SetActive(quitEnabled);
		}
		
		// End turn shows only when not waiting for the network, the local player has not ordered,
		// the GUI is enabled, and either the phase is Playback or turns remain.
		bool endTurnEnabled = BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.WaitingForNetwork &&
			(!BattleGlobals.Instance.HasLocalPlayerOrdered && 
				guiElementsEnabled &&
					(BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback || BattleGlobals.Instance.turnsRemaining > 0 ));
		
		// Replays hide end turn unless the game is being resumed from them.
		if (Globals.Instance.ReplayFilename != null && ! Globals.Instance.IsResumingGame)
		{
			endTurnEnabled = false;
		}
		
		if (endTurnEnabled != endTurnButton.gameObject.activeInHierarchy)
		{
			endTurnButton.gameObject.SetActive(endTurnEnabled);
		}
		
		bool infoEnabled = BattleGlobals.Instance.SelectionManager.AreAnySelected && 
			BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Calculation;
		
		if (infoEnabled != infoButton.gameObject.activeInHierarchy)
		{
			infoButton.gameObject.SetActive(infoEnabled);
		}
		
		// In a networked WaitingForNetwork phase, the dial follows the progress reported by
		// CalculationMessage.
		if(Globals.Instance.ConnectionType != CombatMissionCommon.ConnectionType.None && BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.WaitingForNetwork && networkCalculationProgress >= 0)
		{
			if(!Globals.Instance.IsHost)
			{
				// Slow things down for the Client so it doesn't finish too early
				Thread.Sleep(20);
			}
			
			foreach (GameObject progressLevel in progressLevels)
			{
				progressLevel.SetActive(true);
			}
			
			
			// The increment per progress "light"
			float progressIncrement = 1.0f / (progressLevels.Length - 1);
			
			// Don't handle very first progress level as it acts as the background
			for (int i = 1; i < progressLevels.Length; ++i)
			{
				// Each light covers 1/8 = 0.125. At progress 0.30, lights 1 and 2 are full (alpha
				// 0.5). Light 3 gets (1 − (0.375 − 0.30)/0.125) × 0.5 = 0.2. Lights 4 to 8 get 0.
				if(networkCalculationProgress >= i * progressIncrement)
				{
					progressLevels[i].guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
				}
				else if(networkCalculationProgress > (i-1) * progressIncrement)
				{
					// Tween smoothly between levels
					progressLevels[i].guiTexture.color = new Color(0.5f, 0.5f, 0.5f, (1.0f - ((i * progressIncrement - networkCalculationProgress)/progressIncrement)) * 0.5f);
				}
				else
				{
					progressLevels[i].guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 0.0f);
				}
			}
		}
		else if(Globals.Instance.ConnectionType != CombatMissionCommon.ConnectionType.None && BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.WaitingForNetwork)
		{
			// Hide when not in calculation
			foreach (GameObject progressLevel in progressLevels)
			{
				progressLevel.SetActive(false);
			}
			
			// Cleared so that the next WaitingForNetwork phase starts with no progress.
			networkCalculationProgress = -1;
		}
		
		// A local game or the host lights the dial from SimulationTimeElapsed / TurnLength, using
		// the same rule as the network dial. It starts only once the calculation texture is baked
		// and the background is ready.
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Calculation)
		{
			if (Globals.Instance.ConnectionType == CombatMissionCommon.ConnectionType.None || Globals.Instance.IsHost)
			{
				if (BattleGlobals.Instance.CameraController.hasBakedCalculationTexture && IsReadyForCalculation)
				{
					mainPrompt.gameObject.SetActive (true);
					
					foreach (GameObject progressLevel in progressLevels)
					{
						progressLevel.SetActive(true);
					}
					
					float calculationProgress = BattleGlobals.Instance.SimulationTimeElapsed / BattleGlobals.TurnLength;
					
					// The increment per progress "light"
					float progressIncrement = 1.0f / (progressLevels.Length - 1);
					
					// Don't handle very first progress level as it acts as the background
					for (int i = 1; i < progressLevels.Length; ++i)
					{
						if(calculationProgress >= i * progressIncrement)
						{
							progressLevels[i].guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
						}
						else if(calculationProgress > (i-1) * progressIncrement)
						{
							// Tween smoothly between levels
							progressLevels[i].guiTexture.color = new Color(0.5f, 0.5f, 0.5f, (1.0f - ((i * progressIncrement - calculationProgress)/progressIncrement)) * 0.5f);
						}
						else
						{
							progressLevels[i].guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 0.0f);
						}
					}
				}
			}
		}
		else if (previousHandledPhase != BattleGlobals.Instance.CurrentPhase)
		{
			// Runs on the first frame of a new non-calculation phase. It hides the dial and main
			// prompt and sets end-turn visibility by phase. The per-frame endTurnEnabled check
			// above keeps applying afterwards.
			if (Globals.Instance.ConnectionType == CombatMissionCommon.ConnectionType.None || Globals.Instance.IsHost)
			{
				foreach (GameObject progressLevel in progressLevels)
				{
					progressLevel.SetActive(false);
				}
				
				// Turn off near background
				progressLevels[0].SetActive(false);
				
				mainPrompt.gameObject.SetActive(false);
				
				if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.WaitingForNetwork || BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Calculation)
				{
					if (endTurnButton.gameObject.activeInHierarchy == true)
					{
						endTurnButton.gameObject.SetActive(false);
					}
				}
				else if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup || BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders || BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback)
				{
					if (endTurnButton.gameObject.activeInHierarchy == false)
					{
						endTurnButton.gameObject.SetActive(true);
					}
				}
			}
		}
		
		// Recorded after both branches, so the cleanup branch fires only once per phase change.
		previousHandledPhase = BattleGlobals.Instance.CurrentPhase;
		
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback)
		{
			if(!timeSlider.gameObject.activeInHierarchy)
			{
				timeSlider.gameObject.SetActive(true);
			}
			
			// Live turns use TurnLength and replays use the replay's MaxTime. The zero check
			// avoids dividing by zero. A playback time of 30 with a maxTime of 60 puts the slider
			// at 0.5.
			float maxTime = Globals.Instance.ReplayFilename == null ? BattleGlobals.TurnLength : BattleGlobals.Instance.PlaybackManager.MaxTime;
			if(maxTime == 0f)
			{
				timeSlider.value = 0f;
			}
			else
			{
				timeSlider.value = BattleGlobals.Instance.PlaybackTime / maxTime;
			}
		}
		else
		{
			if(timeSlider.gameObject.activeInHierarchy)
			{
				timeSlider.gameObject.SetActive(false);
			}
		}
		
		HandleKeyboardInput();
	}
	
	void HandleKeyboardInput()
	{
		
	}
	
	/// <summary>
	/// Inverse of the mapping in Update: a slider value of 0.25 with a maxTime of 60 seeks to 15.
	/// </summary>
	public void HandleTimeSliderChange()
	{
		float maxTime = Globals.Instance.ReplayFilename == null ? BattleGlobals.TurnLength : BattleGlobals.Instance.PlaybackManager.MaxTime;
		BattleGlobals.Instance.PlaybackTime = timeSlider.value * maxTime;
	}

	/// <summary>
	/// Update additionally requires hasBakedCalculationTexture before it shows the calculation
	/// dial.
	/// </summary>
	public bool IsReadyForCalculation
	{
		get
		{
			return BattleGlobals.Instance.CameraController.IsCalculationBackgroundReady;
		}
	}

	private void HandleQuitCancelTapped ()
	{
		confirmDialog.SetActive (false);
	}

	private void HandleSurrenderTapped ()
	{
		confirmDialog.SetActive (false);
		BattleGlobals.Instance.Surrender();
	}
	
	/// <summary>
	/// A networked game disconnects before the SplashGUI scene loads.
	/// </summary>
	private void HandleQuitConfirmTapped ()
	{
		if (Globals.Instance.ConnectionType != CombatMissionCommon.ConnectionType.None)
		{
			NetworkManager.Instance.Network.Disconnect(null);
		}
		Application.LoadLevel ("SplashGUI");
	}

	/// <summary>
	/// Clears any error display, then opens the confirm dialog with the surrender option visible.
	/// Update hides that option again on the next frame when turns are over or the phase is not
	/// Orders or Realtime.
	/// </summary>
	private void HandleQuitTapped()
	{
		BattleGlobals.Instance.ErrorManager.HideError();
		confirmDialog.SetActive(true);
		surrenderConfirmButton.gameObject.SetActive (true);
	}

	private void HandleErrorOkButtonTapped()
	{
		HandleQuitConfirmTapped();
	}

	public void SetProgressPrompt(string text)
	{
		progressPrompt.gameObject.SetActive (true);
		progressPrompt.text = text;
	}
	
	/// <summary>
	/// A local game or the host sets lights 1 to 8 transparent, leaving the background, so a new
	/// calculation starts from an empty dial.
	/// </summary>
	public void HandleSimulationStarting()
	{
		if (Globals.Instance.ConnectionType == CombatMissionCommon.ConnectionType.None || Globals.Instance.IsHost)
		{
			for (int i = 1; i < progressLevels.Length; ++i)
			{
				progressLevels[i].guiTexture.color = new Color(0.5f, 0.5f, 0.5f, 0.0f);
			}
		}
	}

	public bool IsEndTurnEnabled { get; set; }

	/// <summary>
	/// The error sound plays at the main camera's position, and only when a clip is assigned.
	/// </summary>
	public void NotifyDisabledAction()
	{
		if (disabledActionClip != null)
		{
			Utility.PlayAudioClip(disabledActionClip, UnityEngine.Camera.main.transform.position, 1f, 100f, 1000f);
		}
	}
}
