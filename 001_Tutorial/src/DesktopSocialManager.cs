/*
 * Desktop ISocialService that reports the operating system user name, always counts as
 * authenticated and ready, and does nothing for leaderboards, achievements and reset.
 */
using UnityEngine;

public class DesktopSocialManager : MonoBehaviour, ISocialService
{
  public string LocalUsername
  {
    get { return ( System.Environment.UserName ); }
  }

  public bool IsAuthenticated
  {
    get { return ( true ); }
  }

  public void UploadEarnedPoints( SocialManager.Leaderboard leaderboard, int points )
  {
  }

  public void ShowLeaderboardGUI( SocialManager.Leaderboard leaderboard )
  {
  }
    
  public void RecordAchievement( SocialManager.Achievement achievement, int amount )
  {
  }

  public void Reset( )
  {
  }

  public bool IsServiceReady
  {
    get { return ( true ); }
  }

  public void Authenticate( System.Action<bool> handler )
  {
    // Calls the handler at once with success, before Authenticate returns.
    handler( true );
  }
}
