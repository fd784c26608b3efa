/*
 * Records the local player's force preference from three buttons, then moves the splash GUI to
 * pendingPage on the first frame the ChooseForce page is current after a tap.
 */
using UnityEngine;

public class ChooseForceGUI : MonoBehaviour
{
    /// <summary>
    /// Static, so a page set by any caller before this page is shown is used here; it defaults to
    /// NotImplemented.
    /// </summary>
    public static SplashGUIGlobals.Page pendingPage = SplashGUIGlobals.Page.NotImplemented;

    public UIButtonAdapter force1Button;
    public UIButtonAdapter force2Button;
    public UIButtonAdapter forceEitherButton;

    bool hasChosen = false;

	// Use this for initialization
	void Start ()
	{
        // Each button sets both forces' flags, so at most one force is preferred, and sends an
        // analytics event.
        force1Button.OnButtonTapped += () =>
        {
            ForceManager.Instance.GetForce(0).IsPreferredByLocalPlayer = true;
            ForceManager.Instance.GetForce(1).IsPreferredByLocalPlayer = false;
            hasChosen = true;
            AnalyticsManager.Instance.TrackEvent("Preference:Force:American");
        };
        force2Button.OnButtonTapped += () =>
        {
            ForceManager.Instance.GetForce(0).IsPreferredByLocalPlayer = false;
            ForceManager.Instance.GetForce(1).IsPreferredByLocalPlayer = true;
            hasChosen = true;
            AnalyticsManager.Instance.TrackEvent("Preference:Force:German");
        };
        forceEitherButton.OnButtonTapped += () =>
        {
            ForceManager.Instance.GetForce(0).IsPreferredByLocalPlayer = false;
            ForceManager.Instance.GetForce(1).IsPreferredByLocalPlayer = false;
            hasChosen = true;
            AnalyticsManager.Instance.TrackEvent("Preference:Force:Random");
        };
	}
	
	// Update is called once per frame
	void Update () {
        if (SplashGUIGlobals.Instance.CurrentPage == SplashGUIGlobals.Page.ChooseForce)
        {
            if (hasChosen)
            {
                SplashGUIGlobals.Instance.TransitionToPage(pendingPage);
                hasChosen = false;
            }
        }
        else
        {
            // Clearing the flag away from this page keeps a tap from triggering a transition on a
            // later visit.
            hasChosen = false;
        }
	}
}
