using System;

/// <summary>
/// A sign-in, leaderboard and achievement service that SocialManager forwards to.
/// </summary>
public interface ISocialService
{
	bool IsServiceReady { get; }
	string LocalUsername { get; }
	bool IsAuthenticated { get; }
	void Authenticate(Action<bool> handler);
	void UploadEarnedPoints(SocialManager.Leaderboard leaderboard, int points);
	void ShowLeaderboardGUI(SocialManager.Leaderboard leaderboard);
	void RecordAchievement(SocialManager.Achievement achievement, int amount);
	void Reset();
}
