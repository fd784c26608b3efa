using UnityEngine;

/// <summary>
/// A menu button that takes the menu to its page. The leaderboard has no page of its own, so its
/// button shows the leaderboards instead.
/// </summary>
[RequireComponent(typeof(UIButtonAdapter))]
public class PageButton : MonoBehaviour
{
	public SplashGUIGlobals.Page page;

	void Start()
	{
		GetComponent<UIButtonAdapter>().OnButtonTapped += HandleTapped;
	}

	void HandleTapped()
	{
		if (page == SplashGUIGlobals.Page.Leaderboard)
		{
			SocialManager.Instance.ShowLeaderboardGUI(SocialManager.Leaderboard.None);
		}
		else if (!SplashGUIGlobals.Instance.IsTransitioning)
		{
			SplashGUIGlobals.Instance.TransitionToPage(page);
		}
	}
}
