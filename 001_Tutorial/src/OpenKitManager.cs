/*
 * Provides the social service on top of OpenKit: sign-in, leaderboards and achievements. Start
 * must run before any leaderboard call, because it fills the map from scenario to leaderboard id
 * that Solo shows and uploads read for the selected scenario. Online always uses one fixed id.
 * Authenticate reaches its caller through a coroutine delayed by one second, so the caller
 * receives the sign-in state as it stands then, not at the moment of the call.
 */
using OpenKit;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CombatMissionCommon;

public class OpenKitManager : MonoBehaviour, ISocialService {
    /// <summary>
    /// Leaderboard id shared by all online matches; UploadEarnedPoints also uses it for every
    /// leaderboard other than Solo.
    /// </summary>
    public const int onlineLeaderboardOpenKitId = 750;
    /// <summary>
    /// Filled in Start. A scenario without an entry has no Solo leaderboard, so showing it does
    /// nothing and an upload is skipped with a warning.
    /// </summary>
    private Dictionary<ScenarioManager.ScenarioId, int> scenarioLeaderboardIds = new Dictionary<ScenarioManager.ScenarioId, int>();
    /// <summary>
    /// Always reports ready; no OpenKit state is checked.
    /// </summary>
    public bool IsServiceReady {
        get { return true; }
    }
    /// <summary>
    /// Falls back from the OpenKit nickname to the operating system user name, then to the
    /// localized Guest string when that name is null or empty.
    /// </summary>
    public string LocalUsername {
        get {
            if (OKManager.IsCurrentUserAuthenticated()) {
                return OKManager.GetCurrentUser().UserNick;
            } else if (!string.IsNullOrEmpty(Environment.UserName)) {
                return Environment.UserName;
            } else {
                return LocalizationManager.Instance.GetString("Guest");
            }
        }
    }

    public void Reset() {
    }

    public void Start() {
        // The four view handlers subscribed here have empty bodies, so these events trigger no
        // work.
        OKManager.ViewWillAppear += new EventHandler(ViewWillAppear);
        OKManager.ViewDidAppear += new EventHandler(ViewDidAppear);
        OKManager.ViewWillDisappear += new EventHandler(ViewWillDisappear);
        OKManager.ViewDidDisappear += new EventHandler(ViewDidDisappear);
		
		scenarioLeaderboardIds [ScenarioManager.ScenarioId.BattlegroupScholze] = 807 ;
		scenarioLeaderboardIds [ScenarioManager.ScenarioId.CrossroadsVillage] = 808 ;
		scenarioLeaderboardIds [ScenarioManager.ScenarioId.DirectFromDetroit] = 809 ;
		scenarioLeaderboardIds [ScenarioManager.ScenarioId.Grandcamp] = 810 ;
		scenarioLeaderboardIds [ScenarioManager.ScenarioId.MorningOfThe902nd] = 811 ;
		scenarioLeaderboardIds [ScenarioManager.ScenarioId.OffTheBeach] = 812 ;
		scenarioLeaderboardIds [ScenarioManager.ScenarioId.PanzerAce] = 813 ;
		scenarioLeaderboardIds [ScenarioManager.ScenarioId.PurpleHeartHill] = 814 ;
		scenarioLeaderboardIds [ScenarioManager.ScenarioId.RavensteinBridge] = 815 ;
		scenarioLeaderboardIds [ScenarioManager.ScenarioId.UncleRedBeach] = 816 ;
    }

    public bool IsAuthenticated {
        get {
            return OKManager.IsCurrentUserAuthenticated();
        }
    }

    public void Authenticate() {
        Authenticate(null);
    }

    /// <summary>
    /// Starts Game Center sign-in if needed. An already authenticated user is reported after the
    /// delay; otherwise the OpenKit login is shown and the result is reported after it is
    /// dismissed. A null handler runs the sign-in without any callback.
    /// </summary>
    public void Authenticate(Action<bool> authenticatedHandler) {
        if (!OKManager.IsPlayerAuthenticatedWithGameCenter()) {
            OKManager.authenticateGameCenterLocalPlayer();
        }
        if (IsAuthenticated) {
            if (authenticatedHandler != null) {
                StartCoroutine(CallDeferred(authenticatedHandler));
            }
        } else {
            OKManager.ShowLoginToOpenKitWithDismissCallback(() => {
                //wait a bit for user to authenticate.
                if (authenticatedHandler != null) {
                    StartCoroutine(CallDeferred(authenticatedHandler));
                }
            });
        }
    }

    /// <summary>
    /// Waits one second, then passes the authentication state read at that moment, so a login that
    /// completes within the delay is reported as true.
    /// </summary>
    IEnumerator CallDeferred(Action<bool> handler) {
        yield return new WaitForSeconds(1);
        handler(IsAuthenticated);
    }

    /// <summary>
    /// None opens the list of all leaderboards rather than a single one.
    /// </summary>
    public void ShowLeaderboardGUI(SocialManager.Leaderboard leaderboard) {
        if (leaderboard == SocialManager.Leaderboard.None) {
            OKManager.ShowLeaderboards();
        } else if (leaderboard == SocialManager.Leaderboard.Online) {
            OKManager.ShowLeaderboard(onlineLeaderboardOpenKitId);
        } else if (leaderboard == SocialManager.Leaderboard.Solo) {
			if (scenarioLeaderboardIds.ContainsKey(Globals.Instance.SelectedScenarioId))
            OKManager.ShowLeaderboard(scenarioLeaderboardIds[Globals.Instance.SelectedScenarioId]);
        }
    }

    public void UploadEarnedPoints(SocialManager.Leaderboard leaderboard, int points) {
        // Zero stands for no leaderboard, which happens only for a Solo scenario missing from the
        // map.
        int websiteId = 0;
        if (leaderboard == SocialManager.Leaderboard.Solo) {
			if (scenarioLeaderboardIds.ContainsKey(Globals.Instance.SelectedScenarioId))
            websiteId = scenarioLeaderboardIds[Globals.Instance.SelectedScenarioId];
        } else {
            websiteId = onlineLeaderboardOpenKitId;
        }
        if (websiteId != 0) {
            Debug.Log("Submitting to " + websiteId);
            // For example, 12500 points displays as 12,500 victory points under an English
            // culture. The LowQuality text is removed from the level name so both quality variants
            // share one Game Center category.
            OKScore score = new OKScore(points, websiteId) { 
                displayString = string.Format("{0:n0} victory points", points),
                gameCenterLeaderboardCategory = Application.loadedLevelName.Replace("LowQuality", string.Empty),
                LeaderboardID = websiteId
            };
            score.SubmitScoreNatively((success, msg) => {
                Debug.Log("Score submitted success: " + success + " msg: " + msg);
            });
        } else {
            Debug.LogWarning("Can't submit to missing leaderboard for " + leaderboard);
        }
    }

    public void RecordAchievement(SocialManager.Achievement achievement, int amount) {
        // The achievement's enum value is used directly as the OpenKit achievement id.
        OKAchievementScore achScore = new OKAchievementScore(amount, (int)achievement);
        achScore.submitAchievementScore((success, msg) => {
            Debug.Log("Achievement progress success: " + success + " msg: " + msg);
        });
    }

    private static void ViewWillAppear(object sender, EventArgs e) {
    }

    private static void ViewWillDisappear(object sender, EventArgs e) {
    }

    private static void ViewDidAppear(object sender, EventArgs e) {
    }

    private static void ViewDidDisappear(object sender, EventArgs e) {
    }
}
