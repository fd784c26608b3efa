using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Spotter : MonoBehaviour, ISimulator
{
	public float spottingFrequency = 4.0f;
	public float spottingBaseChance = 0.25f;

	/// <summary>
	/// The offset of the point from which this unit will perform spotting
	/// </summary>
	public Vector3 spottingOffset;
	
	public System.Action<Element> OnThreatSpotted;
	public System.Action<GameObject> OnTargetPicked;
	public Transform xform;
	
	Vector3 spottedPoint;

	private Element element;

	private IList<Element> spottedElements = new List<Element>();
	private Dictionary<Element, float> spottedTimes = new Dictionary<Element, float>();
	private Dictionary<Element, SpottingState> spottingLosStates = new Dictionary<Element, SpottingState>();
	private Dictionary<Element, SpottingState> spottingLofStates = new Dictionary<Element, SpottingState>();
	
	private GameObject target;
	
	/// <summary>
	/// The position of this spotter's spotting point, in world coordinates
	/// </summary>
	private Vector3 spotterWorldPos;
	
	private Element threat;

	private bool hasContact;
	private bool hasLOF;

	private float previousSpotTime = 0.0f;
	private Vector3 previousSpotPosition;
	private static Ray ray = new Ray();
	private static RaycastHit hitInfo = new RaycastHit();

	private List<CandidateTarget> candidateTargets = new List<CandidateTarget>();

	private OrientableItem orientableItem;
	private Weapon[] weapons;

	private void Awake()
	{
		xform = transform;
	}

	private void Start()
	{
		ControlTarget = true;
		element = GetComponent<Element>();
		orientableItem = GetComponent<OrientableItem>();
		
		previousSpotTime = Random.value * spottingFrequency; // distribute the spotting over time
		weapons = GetComponentsInChildren<Weapon>();

		spotterWorldPos = xform.TransformPoint(spottingOffset);
	}

	public IEnumerable<Element> SpottedElements
	{
		get
		{
			foreach (var spotted in spottedElements)
				yield return spotted;
		}
	}
	
	public bool HasContact
	{
		// Line-of-fire and line-of-sight results are cached separately per element; an entry stays
		// valid until either side moves more than 1 unit in 2D (see UpdateSpottingStates).
		get { return hasContact; }
	}
	

	public bool HasLOF
	{
		get { return hasLOF; }
	}
	
	public bool HasLOS(GameObject candidate, Element candidateElement, bool lineOfFire, out float distToTarget, out Munition.Quadrant quadrant)
	{
		return HasLOS(spotterWorldPos, candidate, candidateElement, lineOfFire, out distToTarget, out quadrant);
	}
	
	public bool HasLOS(Vector3 fromPos, GameObject candidate, Element candidateElement, bool lineOfFire, out float distToTarget, out Munition.Quadrant quadrant)
	{
		bool haveLos = false;

		var stateTable = lineOfFire ? this.spottingLofStates : this.spottingLosStates;
		SpottingState candidateState = null;
		
		// A cached result is returned as is, with its stored distance and quadrant, so no raycasts
		// run for an unmoved pair.
		if ((candidateElement != null) &&
			stateTable.TryGetValue(candidateElement, out candidateState))
		{
			distToTarget = candidateState.distToTarget;
			quadrant = candidateState.quadrant;
			return candidateState.hasLos;
		}
		
		Vector3 targetPoint = new Vector3();
		Vector3 toTarget = new Vector3();

		if (candidateElement != null)
		{
			// Non-element candidates (buildings, other objects) are never cached, so they are
			// raytraced on every call.
			targetPoint = candidateElement.xform.TransformPoint(candidateElement.aimPoint);
		}
		else
		{
			Building building = candidate.GetComponent<Building>();
			if (building != null)
			{
				targetPoint = building.transform.TransformPoint(building.aimPoint);
			}
			else
			{
				targetPoint = candidate.transform.position;
				// tree fix
				targetPoint.y += 2f;
			}
		}

		toTarget = targetPoint - fromPos;
		distToTarget = toTarget.magnitude;
		ray.origin = fromPos;
		ray.direction = toTarget.normalized;
		
		// The ray is cast only up to the target distance, so a heightfield hit beyond the target
		// does not block.
		float distUnitHitsHeightfield = BattleGlobals.Instance.Heightfield.RayTrace(ray, distToTarget, ref spottedPoint);

		// A non-positive result means the ray never met the terrain; mapping it to float.MaxValue
		// lets the distance test below pass.
		if (distUnitHitsHeightfield <= 0f)
		{
			distUnitHitsHeightfield = float.MaxValue;
		}
		
		if (distToTarget < distUnitHitsHeightfield)
		{
			haveLos = true;
		}
		
		// check for terrain collisions
		
		if (haveLos)
		{
			// also check to see we can see over buildings that we're standing in
			Building targetBuilding =
				(candidateElement != null) ?
				candidateElement.OccupiedBuilding :
				null;
			// When either side is inside a building, every hit is examined so that the walls of
			// the spotter's or target's own building are ignored and only a third building blocks.
			if (element.OccupiedBuilding != null || targetBuilding != null)
			{
				var hits = Physics.RaycastAll(ray, 5000f, (1 << 12) | (1 << 25));
				foreach (var hit in hits)
				{
					Building foundBuilding =
						Utility.GetComponentInParents(hit.collider.gameObject, typeof(Building)) as Building;
					if (foundBuilding != null &&
						foundBuilding != element.OccupiedBuilding &&
						foundBuilding != targetBuilding &&
						hit.distance < distToTarget)
					{
						haveLos = false;
						break;
					}
				}
			}
			else if (Physics.Raycast(ray, out hitInfo, 5000f, (1 << 12) | (1 << 25)) && hitInfo.distance < distToTarget)
			{
				// The first obstacle hit only blocks if it is not the candidate itself.
				if (hitInfo.collider == null || hitInfo.collider.gameObject != candidate)
				{
					haveLos = false;
				}
			}
		}

		if (haveLos && lineOfFire)
		{
			// check to see if some friendly is in the way
			var hits = Physics.RaycastAll(ray, distToTarget, 1 << 20);
			foreach (var hit in hits)
			{
				var foundElement = Utility.GetComponentInParents(hit.collider.gameObject, typeof(Element)) as Element;
				if (foundElement != null && foundElement != element)
				{
					if (element.forceIndex == foundElement.forceIndex)
					{
						// if a friendly gun is trying to spot behind some friendly infantry
						if ((element.classification == Element.Classification.Vehicle || element.classification == Element.Classification.Gun) &&
							foundElement.classification == Element.Classification.Infantry)
							continue;
						
						haveLos = false;
						break;
					}
				}
			}
		}

		if (haveLos)
		{
			// The quadrant is measured from this spotter's facing on the XZ plane: up to 45
			// degrees is Front, up to 120 is Side, beyond that is Rear. For example, a target 90
			// degrees off the facing is Side.
			var spottingAngle = Mathf.Atan2(orientableItem.Facing.z, orientableItem.Facing.x) * Mathf.Rad2Deg;
			var losAngle = Mathf.Atan2(ray.direction.z, ray.direction.x) * Mathf.Rad2Deg;
			var spottingPointAngleFromTarget = Mathf.Abs(Mathf.DeltaAngle(spottingAngle, losAngle));

			if (spottingPointAngleFromTarget <= 45f)
			{
				quadrant = Munition.Quadrant.Front;
			}
			else if (spottingPointAngleFromTarget <= 120f)
			{
				quadrant = Munition.Quadrant.Side;
			}
			else
			{
				quadrant = Munition.Quadrant.Rear;
			}
		}
		else
		{
			quadrant = Munition.Quadrant.None;
		}

		// Only Element candidates get a cache entry, since invalidation relies on Element.xform.
		if (candidateElement != null)
		{
			RecordSpottingState(candidateElement, haveLos, distToTarget, quadrant, lineOfFire);
		}

		return haveLos;
	}

	private void RecordSpottingState(Element candidateElement, bool hasLos, float distToTarget, Munition.Quadrant quadrant, bool lineOfFire)
	{
		var stateTable = lineOfFire ? this.spottingLofStates : this.spottingLosStates;
		SpottingState state = null;
		if (!stateTable.TryGetValue(candidateElement, out state))
		{
			state = new SpottingState();
			stateTable[candidateElement] = state;
		}
		
		// The target's position is stored so a later move of more than 1 unit invalidates this
		// entry.
		state.position = candidateElement.xform.position;
		state.hasLos = hasLos;
		state.distToTarget = distToTarget;
		state.quadrant = quadrant;
	}
	
	/// <summary>
	/// This overload checks a bare world point. It reads and writes no cache and ignores the
	/// target's building, but thicket groves block it.
	/// </summary>
	public bool HasLOS(Vector3 targetPoint)
	{
		bool haveLos = false;
		var toTarget = targetPoint - spotterWorldPos;
		
		float distToPosition = toTarget.magnitude;
		ray.direction = toTarget.normalized;
		ray.origin = spotterWorldPos;
		
		// Unlike the element overload, the terrain trace runs the full 5000 units; a hit beyond
		// the point still fails the distance test below.
		float distUnitHitsHeightfield = BattleGlobals.Instance.Heightfield.RayTrace(ray, 5000f, ref spottedPoint);
		if (distUnitHitsHeightfield <= 0f)
		{
			distUnitHitsHeightfield = float.MaxValue;
		}
		if (distToPosition < distUnitHitsHeightfield)
		{
			haveLos = true;
		}

		// check for terrain collisions
		if (haveLos)
		{
			// check for tree groves
			var hits = Physics.RaycastAll(ray, distToPosition, 1 << 24);
			foreach (var hit in hits)
			{
				// instead of getting the groves layer, only get the ones that are thickets
				TreeGrove grove =
					Utility.GetComponentInParents(hit.collider.gameObject, typeof(TreeGrove)) as TreeGrove;
				// Only thicket groves block sight here; thinner groves reduce the spotting chance
				// in Spot instead.
				if (grove != null && grove.isThicket)
				{
					haveLos = false;
					break;
				}
			}

			// if not, check for other obstacles
			if (haveLos)
			{
				// test against all the environment / buildings except tree groves, we don't want false positives
				// because someone in a vehicle blocks the spot
				if (element.OccupiedBuilding != null)
				{
					hits = Physics.RaycastAll(ray, distToPosition,
					                          (1 << 12) | (1 << 25));
					foreach (var hit in hits)
					{
						// check to see where the collider resides
						Building building =
							Utility.GetComponentInParents(hit.collider.gameObject, typeof(Building)) as Building;
						if (building != null && building != element.OccupiedBuilding && hit.distance < distToPosition)
						{
							haveLos = false;
							break;
						}
					}
				}
				else if (Physics.Raycast(ray, out hitInfo, distToPosition, (1 << 12) | (1 << 25)) && hitInfo.distance < distToPosition)
				{
					haveLos = false;
				}
			}
		}

		return haveLos;
	}
	
	private bool IsBurningOrDead(GameObject go)
	{
		var element = go.GetComponent<Element>();
		return (element != null &&
				(element.BehaviorState == BehaviorStateSnapshot.BehaviorState.Burning ||
				 element.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead));
	}
	
	public bool ControlTarget { get; set; }

	/// <summary>
	/// This unit has spotted the element this turn (not necessarily initial spotting)
	/// </summary>
	public bool IsSpotted(Element element)
	{
		return spottedElements.Contains(element);
	}

	/// <summary>
	/// If the element has a valid ordered target and can see it with line of fire
	/// </summary>
	public bool HasLOFToOrderedTarget
	{
		get
		{
			bool hasLofInRange = false;

			// Line of fire alone is not enough; at least one weapon must also reach the target by
			// nominal max range, compared as squared distances.
			if (element.OrderedTarget != null)
			{
				float distOut;
				Munition.Quadrant quadrant;
				var targetHasLof = HasLOS(element.OrderedTarget, element.OrderedTargetElement,
				                          true /*check lof*/,
				                                     out distOut,
				                                     out quadrant);

				if (targetHasLof)
				{
					hasLofInRange = false;
					Vector3 toTarget = element.OrderedTarget.transform.position - xform.position;
					float sqrDist = toTarget.sqrMagnitude;

					foreach (Weapon weapon in weapons)
					{
						if (weapon.nominalMaxRangeSqr > sqrDist)
						{
							hasLofInRange = true;
							break;
						}
					}
				}
			}

			return hasLofInRange;
		}
	}

	private void UpdateSpottingStates()
	{
		// The spotter moving more than 1 unit in 2D drops every cached entry, because cached
		// results depend on the spotter's position and building.
		if (!Utility.AreEqual2D(xform.position, previousSpotPosition, 1f))
		{
			// If the unit has moved, all LOF / LOS states are cleared and
			// recomputed.  This is worth the increased cost of recomputaiton
			// because it means correct accounting of buildings the spotting
			// unit is in, without expensive logic to route the LOF /
			// LOS checks correctly based on the spotting unit's location
			spottingLosStates.Clear();
			spottingLofStates.Clear();
		}
		else
		{
			// If the unit has not moved, we clear the LOS / LOF state of
			// targets that have moved.  If an enemy unit moves, then any
			// potential blockers it had for LOS cease to be valid, thus
			// requiring the LOS / LOF states to be cleared and recomputed
			
			// iterate over a copy of this collection, since we're
			// removing elements at the same time
			var invalidElements = new List<Element>();
			foreach (var losEntry in spottingLosStates)
			{
				if (!Utility.AreEqual2D(losEntry.Value.position, losEntry.Key.xform.position, 1f))
				{
					invalidElements.Add(losEntry.Key);
				}
			}
			
			foreach (var lofEntry in spottingLofStates)
			{
				if (!Utility.AreEqual2D(lofEntry.Value.position, lofEntry.Key.xform.position, 1f))
				{
					invalidElements.Add(lofEntry.Key);
				}
			}

			foreach (var invalidElement in invalidElements)
			{
				spottingLosStates.Remove(invalidElement);
				spottingLofStates.Remove(invalidElement);
			}
		}
	}

	public bool HasSpotted(Element e)
	{
		return spottedElements.Contains(e);
	}

	public SimulationStep Steps
	{
		get { return SimulationStep.EarliestUpdate; }
	}

	public void SimulationEarlyUpdate()
	{	
	}

	public void SimulationUpdate()
	{
	}

	public void SimulationLateUpdate()
	{
		spotterWorldPos = xform.TransformPoint(spottingOffset); 
	}

	public Element OwningElement
	{
		get
		{
			return element;
		}
	}
	
	public void SimulationEarliestUpdate()
	{
		// Burning or dead elements and non-leader group members do no spotting; the group leader
		// spots for the whole group.
		if (element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning &&
		    element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead)
		{
			if (element.Group == null ||
			    element.IsLeader)
			{
				// Spotting runs at most once every spottingFrequency seconds of simulation time;
				// Start staggers the first run with a random offset.
				if (element.ShouldProcessThisFrame &&
				    BattleGlobals.Instance.SimulationTimeTotal - previousSpotTime >= spottingFrequency)
				{
					// Stale cache entries must be dropped before any HasLOS call in this pass.
					UpdateSpottingStates();
					
					spottedElements.Clear();
					previousSpotTime = BattleGlobals.Instance.SimulationTimeTotal;

					float distToTarget = 0f;
					float sightDistance = 0f;
					Munition.Quadrant quadrant = Munition.Quadrant.Top;
					
					// instead of casting a ray every time on the ground element to check spot locations (which is expensive because
					// I have two props, one at each end of the barrel, instead we cache the spot position which only changes when
					// the unit moves / shoots.
					spotterWorldPos = xform.TransformPoint(spottingOffset);

					// valid target is a target that send it is in LOS range
					target = null;
					if (element.OrderedTarget != null)
					{
						if (HasLOS(element.OrderedTarget, element.OrderedTarget.GetComponentInChildren<Element>(),
						           false, out sightDistance, out quadrant) && !IsBurningOrDead(element.OrderedTarget))
						{
							target = element.OrderedTarget.gameObject;
						}
						else
						{
							// An ordered target that is out of sight or already burning or dead is
							// cancelled.
							element.ClearOrderedTarget();
						}
					}

					hasContact = false;
					hasLOF = false;
					candidateTargets.Clear();
					foreach (var active in BattleGlobals.Instance.ActiveElements)
					{
						if (active.playerId != element.playerId &&
						    active.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning &&
						    active.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead)
						{
							// Sight is tested to the group leader's element, but the spot roll and
							// the registration use the member itself.
							Element sightElement = active;
							if (active.Group != null &&
							    !active.IsLeader &&
							    active.Group.leader != null)
							{
								sightElement = active.Group.leader.element;
							}
							if (HasLOS(sightElement.gameObject, sightElement, false, out sightDistance, out quadrant))
							{
								if (Spot(active, sightDistance, quadrant))
								{
									HandleSpotted(active, true);
									
									hasContact = true;
									// Line of fire is tested to the member itself, not its leader,
									// and the candidate's distance is the sight distance to the
									// leader.
									if (HasLOS(active.gameObject, active, true, out distToTarget, out quadrant))
									{
										hasLOF = true;
										candidateTargets.Add(new CandidateTarget()
										                     {
											Element = active,
											Distance = sightDistance
										});
									}

									// threat ends up as the last element spotted in this pass. It
									// is not reset between passes, so an earlier threat can be
									// reported again.
									threat = active;
								}
							}
						}
					}
					
					if (OnThreatSpotted != null)
					{
						OnThreatSpotted(threat);
					}

					if (candidateTargets.Count > 0)
					{
						target = PickTarget(candidateTargets);
					}

					if (ControlTarget)
					{
						if (OnTargetPicked != null)
						{
							// An ordered target within line of fire and weapon range overrides the
							// automatically picked one.
							if (HasLOFToOrderedTarget)
							{
								OnTargetPicked(element.OrderedTarget);
							}
							else
							{
								OnTargetPicked(target);
							}
						}
					}

					previousSpotPosition = xform.position;
				}
				else
				{
					// Not yet time to spot again, so do not re-execute the LOS / LOF logic,
					// but keep registering the previously spotted elements as known
					foreach (var spotted in spottedElements)
					{
						BattleGlobals.Instance.GetPlayer(element.playerId).RegisterKnownSimulationObject(spotted);
					}
				}
			}
			else
			{
				// for the person in the group that is not the leader
				spottedElements.Clear();

				// The spotter will not be a processing ISimulator, so the state
				// must be cleared explicitly
				spottingLosStates.Clear();
				spottingLofStates.Clear();
			}
		}
		else
		{
			// the element is burning or dead!
			spottedElements.Clear();
			
			// The spotter will not be a processing ISimulator, so the state
			// must be cleared explicitly
			spottingLosStates.Clear();
			spottingLofStates.Clear();
		}
	}

	/// <summary>
	/// includeGroup stops the recursion at depth one: group peers, crew and the vehicle spotter are
	/// told with false, so they do not fan out again.
	/// </summary>
	private void HandleSpotted(Element spottedElement, bool includeGroup)
	{
		spottedTimes[spottedElement] = BattleGlobals.Instance.SimulationTimeTotal;
		BattleGlobals.Instance.GetPlayer(element.playerId).RegisterKnownSimulationObject(spottedElement);

		spottedElements.Add(spottedElement);
		// Spotting one member reveals its whole group.
		if (includeGroup && spottedElement.Group != null)
		{
			foreach (var groupPeer in spottedElement.Group.Elements)
			{
				if (groupPeer != spottedElement)
					HandleSpotted(groupPeer, false);
			}
		}
		
		// If a the spotted element is in a vehicle, report the crew as spotted as well
		if (includeGroup)
		{
			Vehicle spottedVehicle = spottedElement.GetComponent<Vehicle>();
			if (spottedVehicle != null)
			{
				foreach (var spottedCrew in spottedVehicle.Occupants)
				{
					HandleSpotted(spottedCrew, false);
				}
			}
		}
		
		// If the spotting element is in a vehicle, tell the vehicle that it has spotted the enemy
		if (element.OccupiedVehicle != null)
		{
			Spotter vehicleSpotter = element.OccupiedVehicle.GetComponent<Spotter>();
			if (vehicleSpotter != null)
			{
				vehicleSpotter.HandleSpotted(spottedElement, false);
			}
		}
	}

	private GameObject PickTarget(IList<CandidateTarget> candidates)
	{
		// Prioritize assualt if this element is an infantry with no anti-tank weapons
		bool prioritizeNewTarget = false;
		GameObject closeAssaultTarget = null;
		float closeAssaultDist = float.MaxValue;

		// Infantry without anti-tank munitions close-assault the nearest non-infantry candidate
		// within 10 units of flat XZ distance, which bypasses scoring.
		if (element.classification == Element.Classification.Infantry)
		{
			Soldier soldier = GetComponent<Soldier>();
			if (!soldier.HasAntiTankMunition)
			{
				foreach (var candidate in candidates)
				{
					if (candidate.Element.classification != Element.Classification.Infantry)
					{
						// check for close-assault
						Vector3 toCandidate = candidate.Element.xform.position - xform.position;
						toCandidate.y = 0;
						float flatDist = toCandidate.magnitude;

						if (flatDist < 10f &&
							flatDist < closeAssaultDist)
						{
							closeAssaultDist = flatDist;
							closeAssaultTarget = candidate.Element.gameObject;
						}
					}
				}
			}
			
			if (closeAssaultTarget != null)
			{
				// start a close-assault
				soldier.CloseAssaultTarget = closeAssaultTarget.GetComponent<Element>();
			}
			else
			{
				soldier.CloseAssaultTarget = null;
			}
		}

		// A close-assault target is returned directly and skips weapon scoring.
		GameObject target = closeAssaultTarget;
		if (target == null)
		{
			foreach (var candidate in candidates)
			{
				// always target the ordered target
				if (candidate.Element.gameObject == element.OrderedTarget)
				{
					// The ordered target gets 10000, far above any computed score (at most about
					// 2), so it always wins.
					candidate.Score = 10000;
					prioritizeNewTarget = true;
				}
				else
				{
					candidate.Score = 0;
					foreach (var weapon in weapons)
					{
						// Weapons with no suitable munition, or softskin targets whose munition
						// has an armorPriority of 0, add nothing.
						var ammo = weapon.PickBestMunition(candidate.Element.targetType);
						if ( ammo == null )
							continue;
						
						if (candidate.Element.targetType == Weapon.TargetType.Soft && ammo.armorPriority == 0)
							continue;
						
						float maxDist = weapon.nominalMaxRange;
						float minDist = weapon.nominalMinRange;
						
						if (candidate.Distance < maxDist)
						{
							// distanceScore goes linearly from 1 at the spotter to 0 at max range.
							// For example, 300 units with a max range of 400 gives 0.25.
							float distanceScore = (maxDist - candidate.Distance) / maxDist;
							float priorityScore = 0;
							
							if (candidate.Element.classification == Element.Classification.Vehicle)
							{
								// If the vehicle has no occupants, lower its priority
								Vehicle vehicleTarget = candidate.Element.GetComponent<Vehicle>();
								if (vehicleTarget != null && vehicleTarget.requiresOccupants && vehicleTarget.NumLivingOccupants == 0)
								{
									priorityScore = 0;
								}
								else
								{
									priorityScore = 0.75f;
								}
							}
							else if (candidate.Element.classification == Element.Classification.SoftVehicle)
							{
								priorityScore = 0.25f;
							}
							else if (candidate.Element.classification == Element.Classification.Gun)
							{
								if (candidate.Element.GetComponent<Vehicle>().NumLivingOccupants == 0)
								{
									priorityScore = 0;
								}
								else
								{
									priorityScore = 1;
								}
							}
							
							// Each weapon in range overwrites the score rather than adding to it,
							// so the last weapon in range decides it.
							candidate.Score =  distanceScore + priorityScore;
							if (candidate.Distance < minDist)
							{
								// targets within minimum range score a tenth
								candidate.Score *= 0.1f;
							}
							
							prioritizeNewTarget = true;
						}
					}
				}
			}

			// With no scored candidate, the closest one is chosen only about 1% of the time;
			// otherwise no automatic target is returned.
			if (!prioritizeNewTarget)
			{
				// if no target has been prioritized select the closest target periodically
				if (Random.value < 0.01f)
				{
					var closestTarget = candidates.OrderBy(c => c.Distance).FirstOrDefault();
					if (closestTarget != null)
					{
						target = closestTarget.Element.gameObject;
					}
				}
			}
			else
			{
				var weightedCandidate = candidates.OrderByDescending(c => c.Score).FirstOrDefault();
				if (weightedCandidate != null)
				{
					target = weightedCandidate.Element.gameObject;
				}
			}
		}

		return target;
	}

	internal class CandidateTarget
	{
		internal Element Element { get; set; }
		internal float Distance { get; set; }
		internal float Score { get; set; }

		public override string ToString()
		{
			return Element.gameObject.name + " dist: " + Distance + " score: " + Score;
		}
	}

	private bool Spot(Element elementToSpot, float distance, Munition.Quadrant quadrant)
	{
		bool hasSpotted = false;

		// if this is the first turn, elements of initially spotted forces are always spotted
		if(BattleGlobals.Instance.TurnNumber == 0 &&
           BattleGlobals.Instance.initiallySpottedForceIndices != null)
		{
			foreach(int id in BattleGlobals.Instance.initiallySpottedForceIndices)
			{
				if(id == elementToSpot.forceIndex)
				{
					return true;
				}
			}
		}

		// The 0.011 slack lets a shot fired just before the previous pass still count as recent.
		bool elementShotRecently = BattleGlobals.Instance.SimulationTimeTotal - elementToSpot.PreviousShootTime <= spottingFrequency + 0.011f;
		
		// The doubled base chance is then scaled by the modifiers below; it may exceed 1, which
		// makes a spot certain.
		float spotChance = spottingBaseChance * 2f;
		if (elementToSpot.classification == Element.Classification.Gun && !elementShotRecently)
		{
			spotChance *= 0.1f;
		}
		else if (elementToSpot.classification == Element.Classification.Infantry)
		{
			if (elementToSpot.IsHiding)
			{
				spotChance *= 0.025f;
			}
			else if (elementToSpot.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneIdle ||
			         elementToSpot.BehaviorState == BehaviorStateSnapshot.BehaviorState.PronePanic ||
			         elementToSpot.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneShooting)
			{
				spotChance *= 0.25f;
			}
		}
		else if (elementToSpot.classification != Element.Classification.Infantry)
		{
			// to look for infantry
			spotChance *= 100;
		}

		// range of a spotting kill is about 800 meters. Actualy with full range use, the enemy can even shoot a enemy 800m + distance away
		// (hit percentage is calculated by weapons data)
		
		float realDistance = distance;
		
		// Distance is clamped at 800, so the falloff (1 - d/800)^2 reaches 0 at 800 or more. For
		// example, 400 units gives 0.25.
		if (distance > 800) distance = 800;
		
		float relativeDistance = 1f - distance / 800f;
		spotChance *= relativeDistance * relativeDistance;

		// modify visibility based on unit behavior
		if (!elementToSpot.IsHiding ||
			elementToSpot.classification != Element.Classification.Infantry)
		{
			if (BattleGlobals.Instance.SimulationTimeTotal - elementToSpot.PreviousMoveTime <= spottingFrequency)
			{
				spotChance *= 2f;
			}
		}

		if (elementShotRecently)
		{
			if (elementToSpot.isConspicuousShooter)
			{
				// enemy sniper will get alerted almost immediately!
				spotChance *= 100000f;
			}
			else
			{
				spotChance *= 8;
			}
		}
		else if (elementToSpot.OccupiedBuilding != null && !elementShotRecently)
		{
			spotChance *= 0.005f;
		}

		// modify the spottability by position to the viewer
		if (quadrant == Munition.Quadrant.Side && !elementShotRecently)
		{
			if (element.classification == Element.Classification.Infantry)
			{
				spotChance *= 0.75f;
			}
			else
			{
				spotChance *= 0.3f;
			}
		}
		else if (quadrant == Munition.Quadrant.Rear && !elementShotRecently)
		{
			if (element.classification == Element.Classification.Infantry)
			{
				spotChance *= 0.25f;
			}
			else
			{
				spotChance *= 0.1f;
			}
		}

		var targetPoint = elementToSpot.xform.TransformPoint(elementToSpot.aimPoint);

		// Every grove crossed on the way multiplies the chance by a tenth of its open fraction; a
		// thicket sets it to -1, which can never succeed.
		var hits = Physics.RaycastAll(spotterWorldPos, targetPoint - spotterWorldPos, realDistance, 1 << 24);
		foreach (var hit in hits)
		{
			TreeGrove grove =
				Utility.GetComponentInParents(hit.collider.gameObject, typeof(TreeGrove)) as TreeGrove;
			if (grove != null)
			{
				if (grove.isThicket)
				{
					spotChance = -1f;
					break;
				}
				spotChance *= (1f - grove.cover) * 0.1f;
			}
			else
			{
				Debug.LogWarning("Hit object on layer Tree Groves with no TreeGrove component! Object was [" + hit.collider.gameObject.name + "]");
			}
		}
		
		if (spotChance > 0f)
		{
			// Anything spotted within the last 6 seconds is kept without a new roll.
			if (GetTimeSinceSpotted(elementToSpot) < 6.0f)
			{
				hasSpotted = true;
			}
			else
			{
				hasSpotted = Random.value <= spotChance;
			}
		}

		return hasSpotted;
	}
	
	/// <summary>
	/// Returns float.MaxValue for an element this spotter has never spotted.
	/// </summary>
	private float GetTimeSinceSpotted(Element element)
	{
		float time = float.MaxValue;

		if (spottedTimes.ContainsKey(element))
		{
			time = BattleGlobals.Instance.SimulationTimeTotal - spottedTimes[element];
		}

		return time;
	}

	internal class SpottingState
	{
		internal Vector3 position;
		internal bool hasLos;
		internal float distToTarget;
		internal Munition.Quadrant quadrant;
	}
}
