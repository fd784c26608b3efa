// Stand-in for the OpenKit sign-in and leaderboard service: the signed-in user and the submitted scores live in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OpenKit
{
	public class OKUser
	{
		public string UserNick { get; internal set; }
	}

	public static class OKManager
	{
		public static event EventHandler ViewWillAppear, ViewDidAppear, ViewWillDisappear, ViewDidDisappear;

		static OKUser currentUser;
		internal static readonly List<OKScore> scores = new List<OKScore>();
		internal static readonly Dictionary<int, int> achievements = new Dictionary<int, int>();

		public static bool IsCurrentUserAuthenticated()
		{
			return currentUser != null;
		}

		public static OKUser GetCurrentUser()
		{
			return currentUser;
		}

		/// <summary>
		/// This machine has no Game Center.
		/// </summary>
		public static bool IsPlayerAuthenticatedWithGameCenter()
		{
			return false;
		}

		public static void authenticateGameCenterLocalPlayer()
		{
		}

		/// <summary>
		/// The login view signs in with OPENKIT_USER, else the local account name, then closes.
		/// </summary>
		public static void ShowLoginToOpenKitWithDismissCallback(Action onDismiss)
		{
			ShowView(() => {
				currentUser = new OKUser { UserNick = Environment.GetEnvironmentVariable("OPENKIT_USER") ?? Environment.UserName };
				Console.WriteLine("OpenKit: signed in as " + currentUser.UserNick);
			});
			onDismiss();
		}

		public static void ShowLeaderboards()
		{
			ShowView(() => {
				Console.WriteLine("OpenKit leaderboards:");
				foreach (int id in scores.Select(s => s.LeaderboardID).Distinct().OrderBy(id => id))
				{
					WriteLeaderboard(id);
				}
			});
		}

		public static void ShowLeaderboard(int leaderboardId)
		{
			ShowView(() => WriteLeaderboard(leaderboardId));
		}

		static void ShowView(Action show)
		{
			ViewWillAppear?.Invoke(null, EventArgs.Empty);
			ViewDidAppear?.Invoke(null, EventArgs.Empty);
			show();
			ViewWillDisappear?.Invoke(null, EventArgs.Empty);
			ViewDidDisappear?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>
		/// Each user's best score on the board, best first.
		/// </summary>
		static void WriteLeaderboard(int leaderboardId)
		{
			Console.WriteLine("OpenKit leaderboard " + leaderboardId + ":");
			int rank = 0;
			foreach (OKScore score in scores.Where(s => s.LeaderboardID == leaderboardId).GroupBy(s => s.user).Select(g => g.OrderByDescending(s => s.points).First()).OrderByDescending(s => s.points))
			{
				Console.WriteLine(string.Format("{0,3}. {1}  {2}", ++rank, score.user, score.displayString));
			}
		}
	}

	public class OKScore
	{
		internal readonly int points;
		internal string user;
		public string displayString { get; set; }
		public string gameCenterLeaderboardCategory { get; set; }
		public int LeaderboardID { get; set; }

		public OKScore(int points, int leaderboardId)
		{
			this.points = points;
			LeaderboardID = leaderboardId;
		}

		public void SubmitScoreNatively(Action<bool, string> callback)
		{
			if (!OKManager.IsCurrentUserAuthenticated())
			{
				callback(false, "No user is signed in");
				return;
			}
			user = OKManager.GetCurrentUser().UserNick;
			OKManager.scores.Add(this);
			callback(true, string.Empty);
		}
	}

	public class OKAchievementScore
	{
		readonly int progress, achievementId;

		public OKAchievementScore(int progress, int achievementId)
		{
			this.progress = progress;
			this.achievementId = achievementId;
		}

		public void submitAchievementScore(Action<bool, string> callback)
		{
			if (!OKManager.IsCurrentUserAuthenticated())
			{
				callback(false, "No user is signed in");
				return;
			}
			OKManager.achievements[achievementId] = progress;
			callback(true, string.Empty);
		}
	}
}
