/*
 * Inert ISocialService implementation. The component removes itself as soon as it wakes, and its
 * members do nothing, report not ready or not authenticated, or return null.
 */
using System;
using UnityEngine;

/// <summary>
/// Stub class for Amazon Game Circle.
/// </summary>
public class AmazonGameCircleManager : MonoBehaviour, ISocialService
{
    private void Awake()
    {
		// Destroy(this) removes only this component, not its GameObject, and the removal is
		// deferred until the end of the current frame.
		Destroy(this);
    }

	public void ShowLeaderboardGUI(SocialManager.Leaderboard leaderboard){}

    public void UploadEarnedPoints(SocialManager.Leaderboard leaderboard, int points){}

    public bool IsServiceReady { get { return false; } }

    #region Unsupported ISocialService Members

    public NetworkBase Network
    {
        get { return null; }
    }

    public void RecordAchievement(SocialManager.Achievement achievement, int amount)
    {
    }

    public string LocalUsername
    {
        get { return null; }
    }

    public void Reset()
    {
    }

    public bool IsAuthenticated { get { return false; } }

	public void Authenticate(Action<bool> handler)
	{
        // The handler is called synchronously with false, so callers waiting on authentication see
        // a failure at once; it must not be null.
        handler(false);
	}

    private bool isServiceReady;
    private NetworkBase network;
    #endregion
}
