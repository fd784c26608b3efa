/*
 * Drives the create-game page. The play style toggles set Globals.PrefersRealtime and a localized
 * label, and the scenario buttons open the scenario page or pick Any. Create clears force
 * preferences, fills JoiningGUI's static selections and moves to the Joining page. While the page
 * is shown, Update refreshes the quoted scenario title; on other pages it syncs the toggles back
 * from PrefersRealtime.
 */
using UnityEngine;

public class CreateGameGUI : MonoBehaviour
{
    public UIButtonAdapter createButton;
    public UIButtonAdapter selectScenariosButton;
    public UIButtonAdapter selectAnyScenarioButton;

    public UILabel selectedScenariosText;
    public UILabel selectedStyleText;

    public UIToggle turnBasedCheckbox;
    public UIToggle realTimeCheckbox;

    protected int selectedForce;
    bool hasCreated = false;

    string errorMessage;

    /// <summary>
    /// Both toggles call this, but only the turn-based toggle is read: off means realtime.
    /// </summary>
    void HandleStyleSelected()
    {
        if (turnBasedCheckbox.value)
        {
            Globals.Instance.PrefersRealtime = false;
            selectedStyleText.text = LocalizationManager.Instance.GetString( "Turns" );
        }
        else
        {
            Globals.Instance.PrefersRealtime = true;
            selectedStyleText.text = LocalizationManager.Instance.GetString( "Realtime" );
        }
    }

	// Use this for initialization
	void Start ()
	{
		createButton.OnButtonTapped += HandleCreateTapped;
        // Each time this component starts, the scenario selection is reset to Any.
        Globals.Instance.SelectedScenarioId = ScenarioManager.ScenarioId.Any;
        turnBasedCheckbox.GetComponent<UIButtonAdapter>().OnButtonTapped += HandleStyleSelected;
        realTimeCheckbox.GetComponent<UIButtonAdapter>().OnButtonTapped += HandleStyleSelected;
        selectScenariosButton.OnButtonTapped += () =>
        {
            SplashGUIGlobals.Instance.TransitionToPage( SplashGUIGlobals.Page.Scenario );
        };
        selectAnyScenarioButton.OnButtonTapped += () =>
        {
            Globals.Instance.SelectedScenarioId = ScenarioManager.ScenarioId.Any;
        };
	}
	
    // Update is called once per frame
    void Update()
    {
        if (SplashGUIGlobals.Instance.CurrentPage == SplashGUIGlobals.Page.CreateGame)
        {
            selectedScenariosText.text = "\"" + SplashGUIGlobals.Instance.ScenarioManager.GetScenarioTitle(Globals.Instance.SelectedScenarioId) + "\"";
        }
        else
        {
            realTimeCheckbox.value = Globals.Instance.PrefersRealtime;
            turnBasedCheckbox.value = !Globals.Instance.PrefersRealtime;
        }
    }

    /// <summary>
    /// Virtual so subclasses can replace it; selectedForce -1 and skill level Anyone are passed to
    /// JoiningGUI through its static fields.
    /// </summary>
    protected virtual void HandleCreateTapped()
    {
        ForceManager.Instance.GetForce(0).IsPreferredByLocalPlayer = false;
        ForceManager.Instance.GetForce(1).IsPreferredByLocalPlayer = false;
        JoiningGUI.selectedStyle = Globals.Instance.PrefersRealtime ? PlayerStyle.Realtime : PlayerStyle.TurnBased;
		JoiningGUI.selectedForce = -1;
        JoiningGUI.skillLevel = PlayerSkillLevel.Anyone;

        SplashGUIGlobals.Instance.TransitionToPage(SplashGUIGlobals.Page.Joining);
    }
}
