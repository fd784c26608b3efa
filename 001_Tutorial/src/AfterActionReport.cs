/*
 * Fills and shows the end-of-battle report for the local (blue) and opponent (red) forces: the
 * outcome, objective status, losses and rounds fired. In solo play or on a networked host, Start
 * calls BuildDisplay, which computes everything from the battle state. A host then sends the
 * result as an AARMessage with blue and red swapped. A networked client skips building, and its
 * values come from Populate instead. Both Start and Populate call UploadPoints, which posts the
 * blue-minus-red score at most once. The OK button hides the panel, and the replay button leaves
 * for the splash scene.
 */
using UnityEngine;
using CombatMissionCommon;
using System.Linq;


public class AfterActionReport : MonoBehaviour {

	public UISprite insignia;
	public UISprite blueInsignia;
	public UISprite redInsignia;
	public UILabel summaryText;
	public UIButtonAdapter okButton;
	public UIButtonAdapter replayButton;
	public UILabel blueObjectiveDetailText;
	public UILabel blueCasualtiesText;
	public UILabel blueTanksLostText;
	public UILabel blueVehiclesLostText;
	public UILabel blueRoundsFiredText;
	public UILabel redObjectiveDetailText;
	public UILabel redCasualtiesText;
	public UILabel redTanksLostText;
	public UILabel redVehiclesLostText;
	public UILabel redRoundsFiredText;
    /// <summary>
    /// Raised at the end of Start, after the display is built, points are uploaded and hasShown is
    /// set.
    /// </summary>
    public event System.Action OnStarted;

    /// <summary>
    /// Guards UploadPoints so that the two call sites, Start and Populate, post points no more than
    /// once.
    /// </summary>
    private bool hasUploadedPoints = false;
	/// <summary>
	/// blueScore is the local player's score and redScore the opponent's. Both are set by
	/// BuildDisplay or by Populate.
	/// </summary>
	private float blueScore = 0;
	private float redScore = 0;
	private bool isVisible = false;

	private bool hasShown = false;
	
	// Use this for initialization
	void Start () {
		if (Globals.Instance.ConnectionType != ConnectionType.None) {
			GA.API.Design.NewEvent("Network:FinishedGame");
		}
		GA.API.Design.NewEvent("FinishedGame");
		
		okButton.OnButtonTapped += HideAAR;
        replayButton.OnButtonTapped += WatchReplay;

        BuildDisplay();
        // Only solo play and the host upload here; a client's scores are still 0 at this point.
        // Example: blue 120 and red 45 posts 75.
        if(Globals.Instance.ConnectionType == ConnectionType.None || Globals.Instance.IsHost)
        	UploadPoints((int)(blueScore-redScore));
        
        hasShown = true;
        if (OnStarted != null)
        {
            OnStarted();
        }
	}

	public bool HasShown
	{
		get { return hasShown; }
	}

	void UploadPoints(int amount)
	{
		// The posted value is recomputed from the blueScore and redScore fields. Nothing is posted
		// in the editor, after an earlier upload, or while a replay file is set.
		if(!Application.isEditor && !hasUploadedPoints && Globals.Instance.ReplayFilename == null)
		{
			hasUploadedPoints = true;
			if(Globals.Instance.ConnectionType == ConnectionType.None)
			{
				SocialManager.Instance.UploadEarnedPoints(SocialManager.Leaderboard.Solo, (int)(blueScore-redScore));
			}
			else
			{
				SocialManager.Instance.UploadEarnedPoints(SocialManager.Leaderboard.Online, (int)(blueScore-redScore));
			}
		}
	}

	/// <summary>
	/// Shows the panel with the force insignia and a "..." placeholder summary. Activating the
	/// object lets Unity run Start, which fills in the real text.
	/// </summary>
	public void Show()
    {		
    	blueInsignia.spriteName = BattleGlobals.Instance.LocalPlayer.Force.spriteName;
    	redInsignia.spriteName = BattleGlobals.Instance.OpponentPlayer.Force.spriteName;
  		gameObject.SetActive(true);
  		summaryText.text = "...";
 		isVisible = true;
	}
	
	/// <summary>
	/// Copies every value from a received message. The message's Blue fields are expected to
	/// already hold this side's own values.
	/// </summary>
	public void Populate(AARMessage msg)
	{
		blueScore = msg.BlueScore;
		redScore = msg.RedScore;
		summaryText.text = msg.SummaryText;
		blueObjectiveDetailText.text = msg.BlueObjectiveDetailText;
		redObjectiveDetailText.text = msg.RedObjectiveDetailText;
		blueCasualtiesText.text = msg.BlueCasualtiesText;
		redCasualtiesText.text = msg.RedCasualtiesText;
		blueTanksLostText.text = msg.BlueTanksLostText;
		redTanksLostText.text = msg.RedTanksLostText;
		blueVehiclesLostText.text = msg.BlueVehiclesLostText;
		redVehiclesLostText.text = msg.RedVehiclesLostText;
		blueRoundsFiredText.text = msg.BlueRoundsFiredText;
		redRoundsFiredText.text = msg.RedRoundsFiredText;
		
		// set the AAR badge
		if(blueScore > redScore)
		{
			insignia.spriteName = BattleGlobals.Instance.forceBlueSpriteName;
		}
		else
		{		
			insignia.spriteName = BattleGlobals.Instance.forceRedSpriteName;
		}

		UploadPoints((int)(msg.BlueScore-msg.RedScore));

	}

	public float BlueScore
	{
		get { return blueScore; }
	}
	
	public float RedScore
	{
		get { return redScore; }
	}
	
	/// <summary>
	/// Sends the splash scene to its replays page, disconnects first when in a networked game, then
	/// loads the SplashGUI scene.
	/// </summary>
	void WatchReplay()
	{
		SplashGUIGlobals.destinationPage = SplashGUIGlobals.Page.Replays;
		ReplayGUI.IsLoadingGame = false;
		if(Globals.Instance.ConnectionType != ConnectionType.None) {
			NetworkManager.Instance.Network.Disconnect(null);
		}
		Application.LoadLevel("SplashGUI");
	}
	
	void HideAAR()
	{
		gameObject.SetActive(false);
		isVisible = false;
		
		// The solo leaderboard opens only after solo games.
		if(Globals.Instance.ConnectionType == ConnectionType.None)
		{
			SocialManager.Instance.ShowLeaderboardGUI(SocialManager.Leaderboard.Solo);
		}
	}

	public bool IsVisible
	{
		get { return isVisible; }
	}

	void BuildDisplay()
	{
		if(Globals.Instance.ConnectionType != ConnectionType.None)
		{
			AnalyticsManager.Instance.TrackEvent("Network:AAR");
		}
		else
		{
			AnalyticsManager.Instance.TrackEvent("Solo:AAR");
		}
		AnalyticsManager.Instance.TrackEvent("AAR");
		
		// A networked client builds nothing here. Its labels keep their values until Populate
		// runs.
		if(Globals.Instance.ConnectionType != ConnectionType.None && !Globals.Instance.IsHost)
		{
			Debug.Log("Not building AAR - will use message instead");
		}
		else
		{
			VictoryLocation.CalculateAllScores();
			
			blueInsignia.spriteName = BattleGlobals.Instance.forceBlueSpriteName;
			redInsignia.spriteName = BattleGlobals.Instance.forceRedSpriteName;
			blueScore = BattleGlobals.Instance.ScoreManager.CalcScore(BattleGlobals.Instance.LocalPlayer.Force);
			redScore = BattleGlobals.Instance.ScoreManager.CalcScore(BattleGlobals.Instance.OpponentPlayer.Force);
			
			// A side wins a major victory when its score is more than double the other's. Example:
			// blue 100, red 40 gives 100 > 80, a blue major victory; blue 100, red 60 is a minor
			// one. Ties, including 0 to 0, fall to the last branch and report a red minor victory.
			if(blueScore > redScore*2) {
				summaryText.text = BattleGlobals.Instance.LocalPlayer.Force.forceName + " " + LocalizationManager.Instance.GetString("MajorVictory");
				insignia.spriteName = BattleGlobals.Instance.forceBlueSpriteName;
			} else if(blueScore > redScore) {
				summaryText.text = BattleGlobals.Instance.LocalPlayer.Force.forceName + " " + LocalizationManager.Instance.GetString("MinorVictory");
				insignia.spriteName = BattleGlobals.Instance.forceBlueSpriteName;
			} else if(redScore > blueScore*2) {
				summaryText.text = BattleGlobals.Instance.OpponentPlayer.Force.forceName + " " + LocalizationManager.Instance.GetString("MajorVictory");
				insignia.spriteName = BattleGlobals.Instance.forceRedSpriteName;
			} else {
				summaryText.text = BattleGlobals.Instance.OpponentPlayer.Force.forceName + " " + LocalizationManager.Instance.GetString("MinorVictory");
				insignia.spriteName = BattleGlobals.Instance.forceRedSpriteName;
			}
			
			float blueVictoryScore = VictoryLocation.GetScore(BattleGlobals.Instance.LocalPlayer.Force);
			float redVictoryScore = VictoryLocation.GetScore( BattleGlobals.Instance.OpponentPlayer.Force);

			// A side's objective is Secured when only that side has a positive victory score,
			// Contention when both do, and Failed when its own score is zero or below.
			if(blueVictoryScore > 0)
			{
				if(redVictoryScore <= 0)
				{
					blueObjectiveDetailText.text = LocalizationManager.Instance.GetString("Secured");
				}
				else
				{
					blueObjectiveDetailText.text = LocalizationManager.Instance.GetString("Contention");
				}
			}
			else
			{
				blueObjectiveDetailText.text = LocalizationManager.Instance.GetString("Failed");
			}
			if(redVictoryScore > 0)
			{
				if(blueVictoryScore <= 0)
				{
					redObjectiveDetailText.text = LocalizationManager.Instance.GetString("Secured");
				}
				else
				{
					redObjectiveDetailText.text = LocalizationManager.Instance.GetString("Contention");
				}
			}
			else
			{
				redObjectiveDetailText.text = LocalizationManager.Instance.GetString("Failed");
			}

			
			Force blueForce = BattleGlobals.Instance.LocalPlayer.Force;
			Force redForce = BattleGlobals.Instance.OpponentPlayer.Force;
			
			// Casualties count this force's ActiveElements that are Dead or Burning, of any
			// classification. The two counts below narrow this to Vehicle and then SoftVehicle.
			// The n0 format adds culture-dependent digit grouping with no decimals, e.g. 1234 as
			// "1,234".
			blueCasualtiesText.text = string.Format("{0:n0}",
			                                        (from e in BattleGlobals.Instance.ActiveElements.Where(e=>e.Force==blueForce && (e.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead || e.BehaviorState == BehaviorStateSnapshot.BehaviorState.Burning))
			                                         select e).Count());
			redCasualtiesText.text = string.Format("{0:n0}",
			                                       (from e in BattleGlobals.Instance.ActiveElements.Where(e=>e.Force==redForce && (e.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead || e.BehaviorState == BehaviorStateSnapshot.BehaviorState.Burning))
			                                        select e).Count());
			
			blueTanksLostText.text = string.Format("{0:n0}",
			                                       (from e in BattleGlobals.Instance.ActiveElements.Where
			                                        	(e=>e.Force==blueForce && (e.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead || e.BehaviorState == BehaviorStateSnapshot.BehaviorState.Burning)
			                                        	 && e.classification == Element.Classification.Vehicle)
			                                        select e).Count());
			redTanksLostText.text = string.Format("{0:n0}",
			                                      (from e in BattleGlobals.Instance.ActiveElements.Where
			                                       (e=>e.Force==redForce && (e.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead || e.BehaviorState == BehaviorStateSnapshot.BehaviorState.Burning)
			                                        && e.classification == Element.Classification.Vehicle)
			                                       select e).Count());

			blueVehiclesLostText.text = string.Format("{0:n0}",
			                                          (from e in BattleGlobals.Instance.ActiveElements.Where
			                                           (e=>e.Force==blueForce && (e.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead || e.BehaviorState == BehaviorStateSnapshot.BehaviorState.Burning)
			                                            && e.classification == Element.Classification.SoftVehicle)
			                                           select e).Count());
			redVehiclesLostText.text = string.Format("{0:n0}",
			                                         (from e in BattleGlobals.Instance.ActiveElements.Where
			                                          (e=>e.Force==redForce && (e.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead || e.BehaviorState == BehaviorStateSnapshot.BehaviorState.Burning)
			                                           && e.classification == Element.Classification.SoftVehicle)
			                                          select e).Count());
			
			// Rounds fired come straight from per-force counters in BattleGlobals.
			blueRoundsFiredText.text = string.Format("{0:n0}", BattleGlobals.Instance.BlueForceRoundsFired);
			redRoundsFiredText.text = string.Format("{0:n0}", BattleGlobals.Instance.RedForceRoundsFired);
			
			// Every Blue field carries this host's red value and every Red field its blue value,
			// so the receiver's Populate shows its own force as blue. The summary text is sent
			// unchanged, since it names the winning force explicitly.
			if(Globals.Instance.ConnectionType != ConnectionType.None && Globals.Instance.IsHost)
			{
				NetworkManager.Instance.Network.SendMessage(new AARMessage(){
					SummaryText = summaryText.text,
					RedScore = blueScore,
					BlueScore = redScore,
					BlueObjectiveDetailText = redObjectiveDetailText.text,
					RedObjectiveDetailText = blueObjectiveDetailText.text,
					BlueCasualtiesText = redCasualtiesText.text,
					RedCasualtiesText = blueCasualtiesText.text,
					BlueTanksLostText = redTanksLostText.text,
					RedTanksLostText = blueTanksLostText.text,
					BlueVehiclesLostText = redVehiclesLostText.text,
					RedVehiclesLostText = blueVehiclesLostText.text,
					BlueRoundsFiredText = redRoundsFiredText.text,
					RedRoundsFiredText = blueRoundsFiredText.text});
			}			
		}
	}
}
