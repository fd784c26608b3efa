/*
 * Tracks a building's entrances and occupation slots, both gathered from child components in
 * Start, where the building also registers with BattleGlobals. OnDisable and OnEnable unregister
 * and re-register it. Slots are kept sorted by ascending priority, and a slot counts as vacant
 * only while its numOccupying is zero. FindFreeSlot ranks a copy of the slots by occupancy first
 * and priority second. Occupants are not stored here but found by scanning the active elements for
 * ones whose OccupiedBuilding is this building.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Building : MonoBehaviour {

	public Vector3 aimPoint;
	public Transform xform;

	
	private BuildingEntry[] entries;
	private List<OccupationSlot> occupationSlots = new List<OccupationSlot>();
	private bool hasVacancy;

	public float coverFactor = 0.75f;

	public int id;
	public bool shouldOccupantsCrouch;
	
	void OnDisable() {
		if (BattleGlobals.Instance != null) { 
			BattleGlobals.Instance.UnregisterBuilding(this);
		}
	}

	/// <summary>
	/// Registers again when enabled after OnDisable; the first registration is done in Start.
	/// </summary>
	void OnEnable() {
		if (BattleGlobals.Instance != null) {
			BattleGlobals.Instance.RegisterBuilding(this);
		}
	}
	
	void Awake()
	{
		xform = transform;
	}
	
	void Start () {
		BattleGlobals.Instance.RegisterBuilding(this);
		
		
		entries = GetComponentsInChildren<BuildingEntry>();

		occupationSlots = new List<OccupationSlot>(GetComponentsInChildren<OccupationSlot>());
		occupationSlots.Sort(priorityComparer);
	}
	
	private static PriorityComparer priorityComparer = new PriorityComparer();
	private static NumOccupyingPriorityComparer numOccupyingPriorityComparer = new NumOccupyingPriorityComparer();
	/// <summary>
	/// Shared by all buildings; FindFreeSlot clears it before and after use so it holds no slots
	/// between calls.
	/// </summary>
	private static List<OccupationSlot> sortedScratchPad = new List<OccupationSlot>();
	
	public int NumVacancies
	{
		get
		{
			int numVacancies = 0;
			foreach (OccupationSlot slot in occupationSlots)
			{
				if (slot.numOccupying == 0)
				{
					numVacancies++;
				}
			}
			return numVacancies;
		}	
	}
	
	public bool HasEntrances {
		get {
			return entries != null && entries.Length > 0;
		}
	}
	
	public bool HasVacancy {
		get {
			hasVacancy = false;
			foreach (OccupationSlot slot in occupationSlots) {
				if (slot.numOccupying == 0) {
					hasVacancy = true;
					break;
				}
			}
			return hasVacancy;
		}
	}

	
	
	public IEnumerable<Element> Occupants {
		get 
		{
			foreach (Element element in BattleGlobals.Instance.ActiveElements) {
				if (element.OccupiedBuilding == this) {
					yield return element;
				}
			}
		}
	}
	
	public BuildingEntry GetClosestEntry(Element source) {
		return GetClosestEntry(source.xform.position);
	}
	
	/// <summary>
	/// Compares squared distances in the horizontal plane only, since y is zeroed; returns null
	/// when there are no entries, and on a tie the first entry found is kept.
	/// </summary>
	public BuildingEntry GetClosestEntry(Vector3 source) {
		BuildingEntry closestEntry = null;
		float closestDistanceSqr = float.MaxValue;

		foreach (BuildingEntry entry in entries) {
			Vector3 directionVector = entry.xform.position - source;
			directionVector.y = 0;
			float distanceSqr = directionVector.sqrMagnitude;
			
			if (distanceSqr < closestDistanceSqr) {
				closestDistanceSqr = distanceSqr;
				closestEntry = entry;
			}
		}

		return closestEntry;
	}
	
	public OccupationSlot GetSlot(int index) {
		OccupationSlot slot = null;
		foreach (OccupationSlot candidate in occupationSlots) {
			if (candidate.index == index) {
				slot = candidate;
				break;
			}
		}
		return slot;
	}
	
	public int GetSlotIndex(OccupationSlot slot)
	{
		// Returns the position in the priority-sorted list, not the slot's own index field, and
		// gives 0 both for the first slot and for a slot not in the list.
		int retVal = 0;
		for (int i = 0; i < occupationSlots.Count; i++)
		{
			if (occupationSlots[i] == slot)
			{
				retVal = i;
				break;
			}
		}
		return retVal;
	}
	
	public OccupationSlot FindFreeSlot()
	{
		OccupationSlot retVal = null;
		if (occupationSlots != null && occupationSlots.Count > 0)
		{
			sortedScratchPad.Clear();
			sortedScratchPad.AddRange(occupationSlots);
			sortedScratchPad.Sort(numOccupyingPriorityComparer);
			// The first slot has the fewest occupants, so it can already be occupied when every
			// slot is.
			retVal = sortedScratchPad[0];
			sortedScratchPad.Clear();
		}
		return retVal;
	}
	
	public override string ToString()
	{
		return string.Format("[Building: {0} Id={1}]", gameObject.name, id);
	}
}

class PriorityComparer : IComparer<OccupationSlot>
{
	public int Compare(OccupationSlot x, OccupationSlot y)
	{
		return x.priority.CompareTo(y.priority);
	}
}

class NumOccupyingPriorityComparer : IComparer<OccupationSlot>
{
	
	public int Compare(OccupationSlot x, OccupationSlot y)
	{
		
		// Occupancy outweighs priority: a free slot of priority 5 scores 5, while an occupied slot
		// of priority 0 scores 1000. This ordering holds while priorities stay within 0 to 999.
		int xVal = x.numOccupying*1000 + x.priority;
		int yVal = y.numOccupying*1000 + y.priority;
		return xVal.CompareTo(yVal);
	}
}
