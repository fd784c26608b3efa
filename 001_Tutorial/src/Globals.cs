using System.Collections.Generic;
using UnityEngine;
using CombatMissionCommon;

/// <summary>
/// State that lasts across scenes: the game being set up or played, its players, and the
/// player's saved settings.
/// </summary>
public class Globals
{
	public const string version = "1.0";

	private static Globals instance;

	private List<CmPlayer> players = new List<CmPlayer>();
	private bool prefersRealtime = true;
	private int visualQuality;
	private bool hasCompletedBootcamp;
	private bool isHost;

	public static Globals Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new Globals();
			}
			return instance;
		}
	}

	public ConnectionType ConnectionType { get; set; }
	public ScenarioManager.ScenarioId SelectedScenarioId { get; set; }
	/// <summary>
	/// A game with no network is always run by this side.
	/// </summary>
	public bool IsHost
	{
		get { return ConnectionType == ConnectionType.None || isHost; }
		set { isHost = value; }
	}

	public string ReplayFilename { get; set; }
	public bool IsResumingGame { get; set; }
	public bool IsTutorial { get; set; }
	public int GameOnlineId { get; set; }
	public string LocalNickname { get; set; }

	public bool PrefersRealtime
	{
		get { return prefersRealtime; }
		set
		{
			prefersRealtime = value;
			PlayerPrefs.SetInt("PrefersRealtime", value ? 1 : 0);
		}
	}

	public int VisualQuality
	{
		get { return visualQuality; }
		set
		{
			visualQuality = value;
			PlayerPrefs.SetInt("VisualQuality", value);
		}
	}

	public bool HasCompletedBootcamp
	{
		get { return hasCompletedBootcamp; }
		set
		{
			hasCompletedBootcamp = value;
			PlayerPrefs.SetInt("HasCompletedBootcamp", value ? 1 : 0);
		}
	}

	/// <summary>
	/// Whether the game being played runs in real time rather than in turns.
	/// </summary>
	public bool IsRealtime
	{
		get { return PrefersRealtime; }
	}

	/// <summary>
	/// Whether this side moves units from the other side's dead-reckoning messages.
	/// </summary>
	public bool ShouldDeadReckon
	{
		get { return ConnectionType != ConnectionType.None && IsRealtime && !IsHost; }
	}

	/// <summary>
	/// Whether this side sends dead-reckoning messages for its simulation.
	/// </summary>
	public bool ShouldSendDeadReckon
	{
		get { return ConnectionType != ConnectionType.None && IsRealtime && IsHost; }
	}

	public IEnumerable<CmPlayer> Players
	{
		get { return players; }
	}

	public void ClearPlayers()
	{
		players.Clear();
	}

	public void AddPlayer(CmPlayer player)
	{
		players.Add(player);
	}

	/// <summary>
	/// Restores the saved settings.
	/// </summary>
	public void Load()
	{
		prefersRealtime = !PlayerPrefs.HasKey("PrefersRealtime") || PlayerPrefs.GetInt("PrefersRealtime") == 1;
		visualQuality = PlayerPrefs.HasKey("VisualQuality") ? PlayerPrefs.GetInt("VisualQuality") : 0;
		hasCompletedBootcamp = PlayerPrefs.HasKey("HasCompletedBootcamp") && PlayerPrefs.GetInt("HasCompletedBootcamp") == 1;
	}
}
