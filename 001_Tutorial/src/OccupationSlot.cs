/*
 * Marks a position with a priority and an occupant count. Awake caches the transform in xform, and
 * ToString reports priority and occupancy.
 */
using UnityEngine;

public class OccupationSlot : MonoBehaviour {
	public Transform xform;
	public int priority;
	
	public int numOccupying;
	public int index;
	public bool isFixedFacing;
	public BehaviorStateSnapshot.BehaviorState defaultBehaviorState = BehaviorStateSnapshot.BehaviorState.PassengerIdle;
	
	void Awake()
	{
		xform = transform;
	}
	
	public override string ToString ()
	{
		return string.Format ("OccupationSlot priority: " + priority + " numOccupying: " + numOccupying);
	}
}
