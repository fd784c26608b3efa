/*
 * Setup-phase placement data for a force's element, with plan numbers, waypoint and random radius
 * options. It removes itself from the object once the battle passes the Setup phase.
 */
using UnityEngine;
using CombatMissionCommon;

public class ScriptedSetupPosition : MonoBehaviour
{
	public int forceIndex;

	public int[] planNumbers;

	public bool isPermanentWaypoint;

	public bool endPermanentWaypointOnHeavyThreat;

	public float permanentWaypointEndTime = 999999;

	public float randomMaxRadius;

	public float randomMinRadius;

	public bool hide;

	public bool autoFacing;

	public ScriptedWaypoint AutomaticWaypoint { get; set; }

	void Update ()
	{
		// Destroy these events when we arrive at the Simentation phase
		if (BattleGlobals.Instance.CurrentPhase > BattleGlobals.Phase.Setup)
		{
			// Destroying the component, not the GameObject, leaves the rest of the object in the
			// scene.
			Destroy(this);
		}
	}
}
