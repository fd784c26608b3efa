/*
 * Holds the settings for a scripted waypoint, plus whether it has been reached.
 */
using UnityEngine;
using CombatMissionCommon;

public class ScriptedWaypoint : MonoBehaviour
{

	public bool HasBeenReached { get; set; }

	public float endTime;

	public Command command;

	public int planNumber;

	public bool disembark;

	public bool endScriptOnContact;

	public bool endScriptOnHeavyThreat;

	public int forceIndex;

	public bool timeUponArrival;

	public bool hide;

	public float randomRadius;

	/// <summary>
	/// Restores only the end time and the reached flag from saved state. All other fields keep
	/// their current values.
	/// </summary>
	public void Load(PlaybackManager.ScriptedWaypointState saved)
	{
		endTime = saved.endTime;
		HasBeenReached = saved.hasBeenReached;
	}

}
