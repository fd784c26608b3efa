using UnityEngine;
using CombatMissionCommon;

/// <summary>
/// The Joining page: asks the network for a match on the scenario and options chosen on the
/// Create Game page, and loads the battle once an opponent is found.
/// </summary>
public class JoiningGUI : MonoBehaviour
{
	public static PlayerStyle selectedStyle;
	/// <summary>
	/// -1 means either force.
	/// </summary>
	public static int selectedForce = -1;
	public static PlayerSkillLevel skillLevel;

	private bool isMatching;

	/// <summary>
	/// The search starts once the page has arrived, and is given up when the page is left (back,
	/// or a network error backing out of it).
	/// </summary>
	void Update()
	{
		bool isShown = SplashGUIGlobals.Instance.CurrentPage == SplashGUIGlobals.Page.Joining && !SplashGUIGlobals.Instance.IsTransitioning;
		if (isShown && !isMatching)
		{
			isMatching = true;
			// The Scenario page resets the connection to a local game while it is shown.
			Globals.Instance.ConnectionType = ConnectionType.Internet;
			NetworkManager.Instance.Network.CreateMatch((int)Globals.Instance.SelectedScenarioId, skillLevel, selectedStyle, selectedForce, HandleMatched);
		}
		else if (isMatching && !isShown)
		{
			isMatching = false;
			NetworkManager.Instance.Network.CancelMatch();
		}
	}

	/// <summary>
	/// Only the first answer to a search counts; a later one, or one after the search was given up,
	/// is ignored.
	/// </summary>
	void HandleMatched(bool isMatched, string message)
	{
		if (!isMatching)
		{
			return;
		}
		isMatching = false;
		if (isMatched)
		{
			SplashGUIGlobals.Instance.LoadScenario(Globals.Instance.SelectedScenarioId);
		}
		else
		{
			SplashGUIGlobals.Instance.errorDialog.Show("Network Error", message);
			SplashGUIGlobals.Instance.TransitionBack();
		}
	}
}
