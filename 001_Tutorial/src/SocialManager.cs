using UnityEngine;
using System;

/// <summary>
/// A proxy to access the complete spectrum of features available among the publishing services. 
/// The class is implemented with the singleton design pattern.
/// 
/// Preconditions:
/// - Time is not Time.timeScale = 0 forever.
/// - Time is not Time.timeScale = 0 during Network cooldown.
/// - People have access to Internet.
/// - People have online social accounts that such service provide.
/// </summary>
public class SocialManager : MonoBehaviour, ISocialService {
	
	public enum Leaderboard {
		Solo,
		Online,
		/// <summary>
		/// None marks the absence of a leaderboard.
		/// </summary>
		None
	}
	
	public enum Achievement {
		BloodlessVictory,
		PanzerHunter,
	}

	public static SocialManager Instance {
		get {
			return instance;
		}
	}
	
	public ISocialService Service {
		get {
			return service;
		}
	}
		
	public void UploadEarnedPoints(Leaderboard leaderboard, int points) {
		service.UploadEarnedPoints(leaderboard, points);
	}
		
	public void ShowLeaderboardGUI(Leaderboard leaderboard) {
		service.ShowLeaderboardGUI(leaderboard);
	}
	
	public void RecordAchievement(Achievement achievement, int amount) {
		service.RecordAchievement(achievement, amount);
	}
	
	public void Reset() {
		service.Reset();
	}
	
	public bool IsServiceReady {
		get {
			return service.IsServiceReady;
		}
	}
	
    public string LocalUsername {
		get {
			return service.LocalUsername;
		}
	}
	
    public bool IsAuthenticated {
		get {
			return service.IsAuthenticated;
		}
	}
	
	public void Authenticate(Action<bool> handler) {
		service.Authenticate(handler);
	}
	
	#region private members 	

	private ISocialService service;
	private static SocialManager instance;

	/// <summary>
	/// Only the first instance survives scene loads and owns the service, and later duplicates
	/// destroy their own GameObject. Every public call forwards to the service, so calls made
	/// before Awake fail because service is still unassigned.
	/// </summary>
	private void Awake() {
		if (instance != null) {
			Destroy(gameObject);
		} else {
			DontDestroyOnLoad (gameObject);
			// conditional depending on the service you are targeting.
	        service = gameObject.AddComponent(typeof(OpenKitManager)) as OpenKitManager;
			instance = this;
		}
	}

	#endregion #region private members 
}
