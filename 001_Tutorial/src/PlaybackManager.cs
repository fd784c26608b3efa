using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Saves a game as it is played, lists the saved games and replays, and reads one back to be
/// watched or resumed.
/// </summary>
public class PlaybackManager : MonoBehaviour
{
	/// <summary>
	/// The header of a saved game or replay.
	/// </summary>
	public class Replay
	{
		public int turnsRemaining;
		public bool hasAIPlayer;
		public string player1Name;
		public string player2Name;
		public DateTime when;
		/// <summary>
		/// The scenario's localized title.
		/// </summary>
		public string scenarioName;
		public string filename;

		public override string ToString()
		{
			return scenarioName + " (" + player1Name + " vs. " + player2Name + ", " + when + ", " + filename + ")";
		}
	}

	/// <summary>
	/// The saved progress of a scripted waypoint.
	/// </summary>
	public class ScriptedWaypointState
	{
		public float endTime;
		public bool hasBeenReached;
	}

	public IEnumerable<Replay> AvailableReplays
	{
		get { throw new NotImplementedException(); }
	}

	/// <summary>
	/// The length of the replay being watched, in seconds.
	/// </summary>
	public float MaxTime
	{
		get { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Returns the path of a decompressed copy of the file.
	/// </summary>
	public string DecompressReplay(string path)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Returns null when the file cannot be read.
	/// </summary>
	public Replay Read(string filename, bool readTurns, bool isResuming)
	{
		throw new NotImplementedException();
	}

	public void ShareReplay(string filename)
	{
		throw new NotImplementedException();
	}
}
