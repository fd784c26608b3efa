using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An objective on the battlefield worth victoryPoints to the force that holds the ground within
/// radius of it. Every enabled location is listed in ActiveLocations.
/// </summary>
public class VictoryLocation : MonoBehaviour
{
	public enum VictoryState
	{
		Neutral,
		Force0,
		Force1,
		Contested
	}

	private static List<VictoryLocation> activeLocations = new List<VictoryLocation>();

	public Transform xform;
	public float radius;
	public float victoryPoints;

	void Awake()
	{
		xform = transform;
	}

	void OnEnable()
	{
		activeLocations.Add(this);
	}

	void OnDisable()
	{
		activeLocations.Remove(this);
	}

	public static IEnumerable<VictoryLocation> ActiveLocations
	{
		get { return activeLocations; }
	}

	public static bool AreAnyActive
	{
		get { return activeLocations.Count > 0; }
	}

	/// <summary>
	/// Recalculates every active location, committing who holds it.
	/// </summary>
	public static void CalculateAllScores()
	{
		foreach (VictoryLocation location in activeLocations)
		{
			location.CalculateScores(true);
		}
	}

	/// <summary>
	/// The victory points the force holds.
	/// </summary>
	public static float GetScore(Force force)
	{
		float score = 0f;
		foreach (VictoryLocation location in activeLocations)
		{
			if (location.State == VictoryState.Force0 + force.ForceIndex)
			{
				score += location.victoryPoints;
			}
		}
		return score;
	}

	/// <summary>
	/// Who holds the location, as last committed.
	/// </summary>
	public VictoryState State { get; set; }

	/// <summary>
	/// The local player's (blue) and the opponent's (red) claim on this location, as last
	/// calculated.
	/// </summary>
	public float BlueScore { get; private set; }
	public float RedScore { get; private set; }

	/// <summary>
	/// Works out BlueScore and RedScore; with commit, also who holds the location. Without it,
	/// nothing that a later commit cannot overwrite is kept.
	/// </summary>
	public void CalculateScores(bool commit)
	{
		// Each side's claim is the number of its living elements on the ground within radius.
		Force blueForce = BattleGlobals.Instance.LocalPlayer.Force;
		BlueScore = RedScore = 0f;
		foreach (Element element in BattleGlobals.Instance.ActiveElements)
		{
			if (Utility.IsWithin2D(xform.position, element.xform.position, radius) && element.OccupiedVehicle == null && !element.IsPendingReinforcement && !element.IsDown)
			{
				if (element.Force == blueForce)
				{
					BlueScore++;
				}
				else
				{
					RedScore++;
				}
			}
		}
		// The side alone on the ground takes the location; both there contest it; an empty
		// location stays with whoever held it.
		if (commit)
		{
			if (BlueScore > 0f && RedScore > 0f)
			{
				State = VictoryState.Contested;
			}
			else if (BlueScore > 0f)
			{
				State = VictoryState.Force0 + blueForce.ForceIndex;
			}
			else if (RedScore > 0f)
			{
				State = VictoryState.Force0 + BattleGlobals.Instance.OpponentPlayer.Force.ForceIndex;
			}
		}
	}
}
