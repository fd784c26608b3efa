/*
 * Drives an AI-controlled unit with a behavior tree that is read from a text asset and steered by
 * scripted waypoints, targets and setup positions. Initialize picks one scripted plan for the
 * whole battle, stored in a static field, trims this agent's waypoints and targets to that plan,
 * finds the unit's element, spotter and simulation object, and loads the tree.
 * BaseSimulationEarlyUpdate ticks the tree at most once per five seconds of simulation time.
 * During a tick the tree asks GetAction for actions by name, and each action is an iterator that
 * yields one TickResult while it reads and writes shared fields such as targetLocation,
 * threatDirection, sirenThreat, interferingThreat and firingPosition. BaseSimulationUpdate then
 * applies any facing an action asked for, and Save and Load keep the waypoint timing across
 * checkpoints.
 */
using System.Collections.Generic;
using UnityEngine;
using Synapse;
using System.IO;
using System;

/// <summary>
/// Derived agents change the defaults through the virtual members: WantsBoundingOverwatch,
/// OnPreBehavior, Disembark, ShouldStandAndFight, CanMove, CanReverse, DefaultMovementCommand,
/// UpdateFacing, OnThreatIdentified, StayWithinLocation and FollowSafePathToSirenThreat.
/// </summary>
public class AgentBase : MonoBehaviour, IAgent {
	/// <summary>
	/// Initialize parses these bytes with Behavior.Read, so the asset must be assigned before
	/// Initialize runs, or reading behaviorTree.bytes throws.
	/// </summary>
	public TextAsset behaviorTree;
	/// <summary>
	/// Works as a queue: index 0 is the waypoint being followed. Initialize keeps only entries of
	/// the chosen plan, and PruneScriptedWaypoints removes entries once their time runs out.
	/// </summary>
	public List<ScriptedWaypoint> scriptedWaypoints;
	public List<ScriptedSetupPosition> scriptedSetupPositions;
	/// <summary>
	/// Index 0 is the active scripted target. While the list is not empty, GetAction, Engage and
	/// DestroySirenThreat leave weapon targeting to the script instead of the spotter or the tree.
	/// </summary>
	public List<ScriptedTarget> scriptedTargets;
	/// <summary>
	/// When true, IsRunning stays false until the element is known to the local player, so the tree
	/// never ticks before that.
	/// </summary>
	public bool idleUntilSpotted;

	/// <summary>
	/// Minimum simulation time between two behavior tree ticks, checked in
	/// BaseSimulationEarlyUpdate.
	/// </summary>
	protected const float behaviorTreeTickFrequencySeconds = 5.0f;
	/// <summary>
	/// Holds the random point picked for each waypoint that has a randomRadius, so later
	/// FollowScript calls reuse the same point instead of drawing a new one each tick. An entry is
	/// removed together with its waypoint.
	/// </summary>
	private Dictionary<ScriptedWaypoint, Vector3> scriptedWaypointDestinations = new Dictionary<ScriptedWaypoint, Vector3>();

	/// <summary>
	/// Squared so that AssessThreat can compare these against sqrMagnitude without a square root:
	/// 70 m for infantry and 100 m for everything else.
	/// </summary>
	private const float infantryInterferenceDistanceSqr = 70.0f * 70.0f;
	private const float otherInterferenceDistanceSqr = 100.0f * 100.0f;

	/// <summary>
	/// Flat radii used by IsDangerous: an enemy this close to a point makes that point dangerous.
	/// </summary>
	private const float dangerousInfantryDist = 40.0f;
	private const float dangerousOtherDist = 50.0f;

	/// <summary>
	/// Starts true, and only FollowScript changes it, always to false, so an agent that leaves its
	/// script never goes back to it.
	/// </summary>
	protected bool isFollowingScript = true;
	protected static RaycastHit hitInfo;
	protected static Vector3 terrainRayHitPoint;
	/// <summary>
	/// Initialize overwrites this with a random value in [-5, 0] so that agents do not all tick in
	/// the same frame.
	/// </summary>
	protected float previousTickTime = -10.0f;
	/// <summary>
	/// Changed only by the IsOnOverwatch setter.
	/// </summary>
	private float previousOverwatchChangeTime = float.MinValue;

	protected static Vector3 checkFireLeftOffset = new Vector3(-2.5f, 0, 0);
	protected static Vector3 checkFireRightOffset = new Vector3(2.5f, 0, 0);
	protected static Vector3 checkFireFrontOffset = new Vector3(0, 0, 2.5f);
	protected static Vector3 checkFireBackOffset = new Vector3(0, 0, -2.5f);

	/// <summary>
	/// Cached by BaseAwake and read by almost every action, so BaseAwake has to run before the
	/// first tick.
	/// </summary>
	public Transform xform;
	protected Spotter spotter;
	protected ISimulationObject simObject;
	protected Element element;
	/// <summary>
	/// Initialize sets isInitialized before the plan step so that step runs only once per agent.
	/// isInitializePending makes OnEnable call Initialize again.
	/// </summary>
	protected bool isInitialized;
	protected bool isInitializePending;

	/// <summary>
	/// Set by ChooseLocation. CheckOccupation, FollowSafePathToVictoryLocation, IdentifyThreat and
	/// the siren firing-position action read it without a null check, so the tree must run
	/// ChooseLocation successfully before them.
	/// </summary>
	protected VictoryLocation targetLocation;
	/// <summary>
	/// A flat unit vector, or zero, computed by ChooseIncomingThreatVector and used as the facing
	/// to take.
	/// </summary>
	protected Vector3 threatDirection;
	/// <summary>
	/// Chosen by IdentifySirenThreat, then used by DestroySirenThreat and the siren firing-position
	/// search.
	/// </summary>
	protected Element sirenThreat;
	/// <summary>
	/// Set from outside through SetThreat and SetTarget. ChooseIncomingThreatVector falls back to
	/// these two when the weighted threat sum is zero.
	/// </summary>
	protected Element spottedThreat;
	protected GameObject spottedTarget;
	protected Behavior rootBehavior;

	/// <summary>
	/// Chosen by FindFiringPositionForTarget and followed by FollowSafePathToSirenThreat.
	/// isUsingFiringPosition is reset at the start of every tick, so it is true only when the
	/// current tick picked a position.
	/// </summary>
	internal Vector3 firingPosition;
	internal bool isUsingFiringPosition;
	/// <summary>
	/// Set by IdentifyThreat and used by Engage and by the ChooseCloseFiringPosition action, so
	/// both need a successful IdentifyThreat earlier in the tick.
	/// </summary>
	protected Element interferingThreat;
	/// <summary>
	/// BaseSimulationEarlyUpdate compares this before and after a tick to see whether the tree
	/// dropped a target it had chosen.
	/// </summary>
	protected GameObject selectedWeaponsTarget;
	private AgentBase overwatchPartner = null;
	private bool isOnOverwatch = false;

	/// <summary>
	/// The element last aimed at by Engage or DestroySirenThreat. OrientAgainstIncomingThreatVector
	/// makes a gun face it.
	/// </summary>
	private Element target;

	/// <summary>
	/// Reset before every tick and set by ChooseIncomingThreatVector, so
	/// OrientAgainstIncomingThreatVector computes the vector only when no earlier action in the
	/// tick has.
	/// </summary>
	private bool hasUpdatedIncomingThreatVector = false;

	/// <summary>
	/// Static, so every agent in the battle shares one plan. A value of -1 means no plan has been
	/// chosen yet, and the first agent to initialize chooses it.
	/// </summary>
	public static int currentScriptedPlan = -1;

	/// <summary>
	/// Used instead of a random plan when a replay file is set, so a replay follows the same plan.
	/// </summary>
	public static int replayScriptedPlan = 0;

	/// <summary>
	/// Set once the element's suppression goes above 0.1 and never cleared. After that, scripted
	/// hide orders are ignored.
	/// </summary>
	private bool hasTakenFire = false;
	private bool hasBeenSpotted = false;

	/// <summary>
	/// Vector3.zero means no facing change is waiting. UpdateFacing applies the value once and then
	/// clears it.
	/// </summary>
	protected Vector3 newDesiredStationaryFacing;

	private void OnEnable() {
		// Initialize sets this flag when it is called on an inactive object, so enabling the object
		// later runs Initialize again.
		if (isInitializePending) {
			Initialize();
		}
	}

	public Element Element {
		get { return element; }
	}

	/// <summary>
	/// Called when this defender gets defeated and another one picks up the slack.
	/// Override this if your behavior has data that needs to be transferred between the two.
	/// </summary>
	/// <param name="fromAgent">The new agent that has taken over from this defender.</param>
	public void AssumeLeadership(AgentBase fromAgent) {
        if (fromAgent != null)
        {
            // Only the overwatch flag is copied from fromAgent, and the field is written directly,
            // so PreviousOverwatchChangeTime is not stamped. A null fromAgent leaves this agent
            // unchanged.
            isOnOverwatch = fromAgent.isOnOverwatch;
        }
	}

	/// <summary>
	/// False by default. A derived agent overrides it to take part in bounding overwatch.
	/// </summary>
	public virtual bool WantsBoundingOverwatch {
		get { return false; }
	}

	public AgentBase OverwatchPartner {
		get { return overwatchPartner; }
		set {  overwatchPartner = value; }
	}

	public bool IsOnOverwatch { 
		get { return isOnOverwatch; }
		// Every assignment stamps the current simulation time, even when the value stays the same.
		set { isOnOverwatch = value; previousOverwatchChangeTime = BattleGlobals.Instance.SimulationTimeTotal; }
	}

	public float PreviousOverwatchChangeTime {
		get { return previousOverwatchChangeTime; }
	}

	/// <summary>
	/// Called when this defender identifies a new threat in its immediate vicinity.
	/// Override this if the behavior has data that should be passed along in this case.
	/// </summary>
	/// <param name="threat">The threat.</param>
	protected virtual void OnThreatIdentified(Element threat) {
	}

	protected void BaseAwake() {
		xform = this.transform;		
	}

	public virtual void Initialize() {
		// The plan step runs only for an active agent that has not been initialized yet. In every
		// other case, including an agent that is already initialized, the pending flag is set. The
		// trimming and loading below run either way.
		if (this.gameObject.activeInHierarchy && !isInitialized) {
			isInitialized = true;
			isInitializePending = false;
			// this is usually run in Awake normally, but some FP units do some funny business and "awake" on demand
			// so we'll check that the scripted plan is ready before initializing.
			if (currentScriptedPlan < 0) {
				// Uses the force of the first AI player in Players, or 0 when there is no AI
				// player.
				int forceIndex = 0;
				foreach (CmPlayer player in BattleGlobals.Instance.Players) {
					if (player.IsAI) {
						forceIndex = player.Force.ForceIndex;
						break;
					}
				}
				// pick a random plan to use for this battle
				int numPlans = 0;
				// numPlans ends as the highest plan number found among this force's waypoints and
				// setup positions, plus one. Example: plan numbers 0, 1 and 2 give numPlans 3.
				GameObject[] scriptedObjects = GameObject.FindGameObjectsWithTag("Scripted");
				foreach (GameObject scriptedObject in scriptedObjects) {
					ScriptedWaypoint wp = scriptedObject.GetComponent<ScriptedWaypoint>();
					if (wp != null && wp.forceIndex == forceIndex && wp.planNumber > numPlans)
						numPlans = wp.planNumber;
					ScriptedSetupPosition sp = scriptedObject.GetComponent<ScriptedSetupPosition>();
					if (sp != null && sp.forceIndex == forceIndex) {
						foreach (int planNumber in sp.planNumbers) {
							if (planNumber > numPlans) {
								numPlans = planNumber;
							}
						}
					}
				}
				numPlans++;
				// if we're watching a replay, we need to use the plan from the replay
				if (Globals.Instance.ReplayFilename != null) {
					currentScriptedPlan = replayScriptedPlan;
				}
				// otherwise pick one at random and save it
				else {
					currentScriptedPlan = numPlans;
					// UnityEngine.Random.value can return exactly 1.0, which would give numPlans
					// itself, so the draw repeats until it falls below numPlans. Example: numPlans
					// 3 and a value of 0.5 give plan 1.
					while (currentScriptedPlan >= numPlans) {
						currentScriptedPlan = (int)(UnityEngine.Random.value * numPlans);
					}
				}
				// at the start of each battle, kick off some permanent waypoints
				foreach (GameObject scriptedObject in scriptedObjects) {
					ScriptedSetupPosition sp = scriptedObject.GetComponent<ScriptedSetupPosition>();
					if (sp != null && sp.isPermanentWaypoint && sp.forceIndex == forceIndex) {
						bool found = false;
						foreach (int planNum in sp.planNumbers) {
							if (planNum == currentScriptedPlan) {
								found = true;
								break;
							}
						}
						if (found) {
							GameObject wpObj = new GameObject("ScriptedWaypoint for " + sp.gameObject.name);
							ScriptedWaypoint wp = (ScriptedWaypoint)wpObj.AddComponent(typeof(ScriptedWaypoint));
							wpObj.transform.position = sp.transform.position;
							wp.endTime = sp.permanentWaypointEndTime;
							wp.command = Command.Move;
							wp.planNumber = currentScriptedPlan;
							wp.forceIndex = sp.forceIndex;
							wp.endScriptOnHeavyThreat = sp.endPermanentWaypointOnHeavyThreat;
							wp.hide = sp.hide;
							sp.AutomaticWaypoint = wp;
						}
					}
				}
			}
		}
		else {
			isInitializePending = true;
		}
		// This runs even when the plan step was skipped. A null entry is logged and skipped.
		foreach (ScriptedSetupPosition sp in scriptedSetupPositions) {
			if (sp == null)
				Debug.LogWarning(gameObject.name + " has null scripted setup positions");
			else if (sp.AutomaticWaypoint != null) {
				bool preAdd = false;
				foreach (int planNumber in sp.planNumbers) {
					if (planNumber == currentScriptedPlan) {
						preAdd = true;
						break;
					}
				}
				if (preAdd)
					scriptedWaypoints.Insert(0, sp.AutomaticWaypoint);
			}
		}
		// remove any waypoints that aren't in the chosen script plan
		List<ScriptedWaypoint> removeMe = new List<ScriptedWaypoint>();
		foreach (ScriptedWaypoint wp in scriptedWaypoints) {
			if (wp == null)
				Debug.LogWarning(gameObject.name + " has null scripted waypoints");
			if (wp == null || wp.planNumber != currentScriptedPlan)
				removeMe.Add(wp);
		}
		foreach (ScriptedWaypoint wp in removeMe)
			scriptedWaypoints.Remove(wp);

		// remove any targets that aren't in the chosen script plan
		List<ScriptedTarget> removeMeTarget = new List<ScriptedTarget>();
		foreach (ScriptedTarget item in scriptedTargets) {
			if (item == null)
				Debug.LogWarning(gameObject.name + " has null scripted waypoints");
			if (item == null || item.planNumber != currentScriptedPlan)
				removeMeTarget.Add(item);
		}
		foreach (ScriptedTarget entry in removeMeTarget)
			scriptedTargets.Remove(entry);

		element = GetComponentInChildren<Element>();
		spotter = GetComponent<Spotter>();
		// A Vehicle is preferred, and Soldier is tried only when there is no Vehicle.
		simObject = GetComponent<Vehicle>();
		if (simObject == null)
			simObject = GetComponent<Soldier>();
		if (simObject == null)
			Debug.LogError("Failed to find simulation object for agent!");
		// random out of phase time for first check
		previousTickTime = -UnityEngine.Random.value * behaviorTreeTickFrequencySeconds;

		// If the tree fails to load, rootBehavior stays null and IsRunning reports false, so the
		// agent never ticks.
		using (MemoryStream stream = new MemoryStream(behaviorTree.bytes)) {
			rootBehavior = Behavior.Read(stream);
		}
		if (rootBehavior == null) {
			Debug.LogWarning("Failed to load root behavior for " + gameObject.name);
		}
		else {
			rootBehavior.Agent = this;
		}
	}

	protected void BaseStart() {
		
	}

	public void Load(BinaryReader reader) {
		// Reads the format Save writes: a UInt16 count, then an endTime float and a reached bool
		// for each waypoint.
		int count = reader.ReadUInt16();
		// if elements have been removed from the script, remove from our script too so that the agent moves on
		// in other words, scripts can be completely rearranged between checkpoints as long as you only remove
		// waypoints, eg. in the armory upgrade screen
		while (scriptedWaypoints.Count > count) {
			// Drops waypoints from the front until the list is no longer than the saved count.
			// Example: 5 waypoints and a saved count of 3 remove the first two, and the three
			// records go to the remaining three in order.
			scriptedWaypoints.RemoveAt(0);
		}
		for (int i = 0; i < count; ++i) {
			float endTime = reader.ReadSingle();
			bool reached = reader.ReadBoolean();
			// Records beyond the current list length are still read, which keeps the stream in
			// step for whatever is read after them.
			if (i < scriptedWaypoints.Count) {
				scriptedWaypoints[i].endTime = endTime;
				scriptedWaypoints[i].HasBeenReached = reached;
			}
		}
	}

	public void Save(BinaryWriter writer) {
		if (element != null && BattleGlobals.Instance.GetPlayer(element.playerId).IsAI) {
			// we may not have any scripted waypoints if we started this battle
			// with a null behavior in our units (wait for spot units)
			if (scriptedWaypoints != null) {
				// Writes the live endTime, so a timeUponArrival waypoint that has been reached
				// saves its absolute end time along with its reached flag.
				writer.Write((UInt16)(scriptedWaypoints.Count));
				foreach (ScriptedWaypoint wp in scriptedWaypoints) {
					writer.Write(wp.endTime);
					writer.Write(wp.HasBeenReached);
				}
			}
			else {
				writer.Write((UInt16)0);
			}
		}
	}

	public string Name {
		get {
			return gameObject.name;
		}
	}

	public virtual bool IsRunning {
		get {
			// Ticks only when the component is enabled, the tree has loaded, the element has no
			// group or leads it, is not broken, and is either not waiting to be spotted or already
			// spotted.
			return enabled && rootBehavior != null && (element.Group == null || element.IsLeader) && !element.IsBroken && (!idleUntilSpotted || HasBeenSpotted);
		}
	}

	public bool HasBeenSpotted {
		get {
			if (element.isKnownToLocalPlayer) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Returning false skips the whole tick. previousTickTime is then left unchanged, so the check
	/// runs again at the next early update.
	/// </summary>
	protected virtual bool OnPreBehavior() { return true; }

	/// <summary>
	/// Runs only in the Setup phase for AI units. It places the unit at the first setup position
	/// that belongs to the current plan, then clears scriptedSetupPositions so setup never repeats.
	/// </summary>
	public void Setup() {
		if (element != null && BattleGlobals.Instance.GetPlayer(element.playerId).IsAI) {
			if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup) {
				if (scriptedSetupPositions != null) {
					SetupPositioner sp = this.GetComponent<SetupPositioner>();
					if (sp != null) {
                        foreach (ScriptedSetupPosition original in scriptedSetupPositions) {
                            bool found = false;
							if (original == null)
								Debug.LogError(gameObject.name + " has null scripted setup positions");
                            if (original.planNumbers != null)
                            {
                                for (int i = 0; i < original.planNumbers.Length; ++i)
                                {
                                    if (original.planNumbers[i] == currentScriptedPlan)
                                    {
										found = true;
                                        break;
                                    }
                                }
                            }
                            if (found) {

                                // add some randomness into the position we pick
                                Vector3 pos = original.transform.position;
                                // Picks a uniform distance between the minimum and maximum radius
                                // in a random direction around the vertical axis. Example: min 5,
                                // max 15 and a value of 0.5 give 10 m. A maximum of 0 turns off
                                // the offset even when a minimum is set.
                                if (original.randomMaxRadius > 0f)
                                {
                                    float dist = original.randomMinRadius + UnityEngine.Random.value * (original.randomMaxRadius - original.randomMinRadius);
                                    Vector3 dir = Vector3.forward;
                                    Quaternion q = Quaternion.AngleAxis(UnityEngine.Random.value * 360f, Vector3.up);
                                    dir = q * dir;
                                    pos += dir * dist;
                                }
                                if (original.autoFacing) {
									OrientableItem oi = GetComponent<OrientableItem>();
									Vector3 facing = original.transform.forward;
									// The facing is flattened to the ground plane and normalized
									// before it is applied.
									facing.y = 0.0f;
									facing.Normalize();
									oi.Facing = facing;
									Soldier s = GetComponent<Soldier>();
									if (s != null) {
										s.AssumeDefaultSetupStance();
									}
									Vehicle v = GetComponent<Vehicle>();
									if (v != null) {
										v.OrientOnTerrain();
									}
								}
                                sp.Place(pos);
                                // DontRequireReceiver means no error is raised when no component
                                // handles the message. Commit runs after the broadcast, and the
                                // break means only the first matching setup position is used.
                                gameObject.BroadcastMessage("HandleManuallyRepositioned", SendMessageOptions.DontRequireReceiver);
								sp.Commit();
								break;
							}
						}
					}
				}
				// Cleared even when nothing was placed, so later calls do nothing.
				scriptedSetupPositions = null;
			}
		}
	}

	protected virtual void UpdateFacing() {
		// A zero vector means nothing is pending, so a facing of exactly zero can never be
		// requested.
		if (newDesiredStationaryFacing != Vector3.zero) {
			simObject.FaceDirection = newDesiredStationaryFacing;
			newDesiredStationaryFacing = Vector3.zero;
		}
	}

	protected void BaseSimulationUpdate() {
		UpdateFacing();
	}

	protected void BaseSimulationEarlyUpdate() {
		// Unity's Destroy takes effect only after the current update loop, so enabled is set to
		// false as well to stop the rest of this frame's callbacks.
		if (element == null || !BattleGlobals.Instance.GetPlayer(element.playerId).IsAI) {
			// there's a chance that the agent has no AI element (all gun crew are dead, for instance)
			// we need to destroy ourself (no errors) so that we don't respond to any observer events
			Destroy(this);
			enabled = false;
		}
		else if (IsRunning && element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning && element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead
            && (BattleGlobals.Instance.SimulationTimeTotal - previousTickTime) >= behaviorTreeTickFrequencySeconds) {
			if (element.Suppression > 0.1f)
				hasTakenFire = true;
			// Reset before the tree runs so that only a firing-position search in this tick can
			// set it again.
			isUsingFiringPosition = false;
			if (OnPreBehavior()) {
				hasUpdatedIncomingThreatVector = false;
				GameObject previousTarget = null;
				ScriptedTarget t = GetNextScriptedTarget();
				// A scripted target overrides the tree: its position becomes the ordered target
				// and the spotter stops choosing targets. Without one, the current weapons target
				// is remembered so its loss can be seen.
				if (t != null) {
					simObject.Element.OrderedTargetPos = t.transform.position;
					spotter.ControlTarget = false;
				}
				else {
					previousTarget = selectedWeaponsTarget;
				}
				// Begin is called before Tick on every interval. During Tick the tree calls back
				// into GetAction.
				rootBehavior.Begin();
				rootBehavior.Tick();
				// we previously acquired a target via the behavior tree, but no longer
				// have one, so clear it
				if (t == null && selectedWeaponsTarget == null && previousTarget != null) {
					simObject.ClearTarget();
				}
				// The time is stamped only after a tick has actually run.
				previousTickTime = BattleGlobals.Instance.SimulationTimeTotal;
			}
		}
	}

	public IEnumerator<TickResult> GetAction(string actionName) {
		if (BattleGlobals.Instance.debugBehaviors) {
			Debug.Log("Action for " + gameObject.name + ": " + actionName + " at time " + BattleGlobals.Instance.SimulationTimeTotal);
		}
		// The spotter gets target control back on every action call unless a scripted target
		// exists. Engage and DestroySirenThreat can take it away again later in the same tick.
		spotter.ControlTarget = (GetNextScriptedTarget() == null);
		// Maps the tree's action names to iterators. An unknown name is logged and gets Idle,
		// which succeeds.
		if (actionName == "ChooseLocation") {
			return ChooseLocation().GetEnumerator();
		}
		else if (actionName == "FollowScript") {
			return FollowScript().GetEnumerator();
		}
		else if (actionName == "StayWithinLocation") {
			return StayWithinLocation().GetEnumerator();
		}
		else if (actionName == "IdentifySirenThreat") {
			return IdentifySirenThreat().GetEnumerator();
		}
		else if (actionName == "ChooseIncomingThreatVector") {
			return ChooseIncomingThreatVector().GetEnumerator();
		}
		else if (actionName == "OrientAgainstIncomingThreatVector") {
			return OrientAgainstIncomingThreatVector().GetEnumerator();
		}
		else if (actionName == "IdentifyThreat") {
			return IdentifyThreat().GetEnumerator();
		}
		else if (actionName == "FindSafePathToVictoryLocation") {
			return FindSafePathToVictoryLocation().GetEnumerator();
		}
		else if (actionName == "FollowSafePathToVictoryLocation") {
			return FollowSafePathToVictoryLocation().GetEnumerator();
		}
		else if (actionName == "CheckOccupation") {
			return CheckOccupation().GetEnumerator();
		}
		else if (actionName == "FindSafePathToSirenThreat") {
			return FindSafePathToSirenThreat().GetEnumerator();
		}
		else if (actionName == "FollowSafePathToSirenThreat") {
			return FollowSafePathToSirenThreat().GetEnumerator();
		}
		else if (actionName == "DestroySirenThreat") {
			return DestroySirenThreat().GetEnumerator();
		}
		else if (actionName == "FindFiringPositionForSirenThreat") {
			// Looks for a spot to fire on the siren threat within 90% of the victory location's
			// radius, centered on that location.
			return FindFiringPositionForTarget(sirenThreat, targetLocation.xform.position, targetLocation.radius * 0.9f).GetEnumerator();
		}
		else if (actionName == "FindSafePathAroundThreat") {
			return FindSafePathAroundThreat().GetEnumerator();
		}
		else if (actionName == "ChooseCloseFiringPosition") {
			// Looks for a spot within 70 m of the agent's current position to fire on the
			// interfering threat.
			return FindFiringPositionForTarget(interferingThreat, xform.position, 70.0f).GetEnumerator();
		}
		else if (actionName == "FindPathToFiringPosition") {
			return FindPathToFiringPosition().GetEnumerator();
		}
		else if (actionName == "FollowPathToFiringPosition") {
			return FollowPathToFiringPosition().GetEnumerator();
		}
		else if (actionName == "Engage") {
			return Engage().GetEnumerator();
		}
		else if (actionName == "FindSafePathToThreatFlank") {
			return FindSafePathToThreatFlank().GetEnumerator();
		}
		else {
			Debug.LogError("Unknown action [" + actionName + "]");
		}
		return Idle().GetEnumerator();
	}

	/// <summary>
	/// Always fails, so the tree never takes a flanking branch in the base agent.
	/// </summary>
	private IEnumerable<TickResult> FindSafePathToThreatFlank() {
		if (BattleGlobals.Instance.debugBehaviors) {
			Debug.Log(gameObject.name + " decided there is no good path to flank threat");
		}
		yield return TickResult.Fail;
	}

	private IEnumerable<TickResult> Engage() {
		// Does nothing while a scripted target exists, but still reports success. Otherwise it
		// stops moving and aims at interferingThreat, which must be set.
		if (GetNextScriptedTarget() == null) {
			if (BattleGlobals.Instance.debugBehaviors) {
				Debug.Log(gameObject.name + " engaging threat " + interferingThreat.name);
			}
			element.ClearWaypoints();
			simObject.SetTarget(interferingThreat.gameObject);
			target = interferingThreat;
			selectedWeaponsTarget = interferingThreat.gameObject;
			spotter.ControlTarget = false;
		}
		yield return TickResult.Success;
	}

	/// <summary>
	/// Always succeeds, so moving to the firing position is not a separate step here.
	/// </summary>
	private IEnumerable<TickResult> FollowPathToFiringPosition() {
		if (BattleGlobals.Instance.debugBehaviors) {
			Debug.Log(gameObject.name + " decided it is now in a good firing position for threat");
		}
		yield return TickResult.Success;
	}

	private IEnumerable<TickResult> FindPathToFiringPosition() {
		if (BattleGlobals.Instance.debugBehaviors) {
			Debug.Log(gameObject.name + " decided there is a path to firing position for threat");
		}
		yield return TickResult.Success;
	}

	private IEnumerable<TickResult> ChooseCloseFiringPosition() {
		if (BattleGlobals.Instance.debugBehaviors) {
			Debug.Log(gameObject.name + " decided there is a good firing position for threat");
		}
		yield return TickResult.Success;
	}

	/// <summary>
	/// Always fails, so the path-around-threat branch is never taken in the base agent.
	/// </summary>
	private IEnumerable<TickResult> FindSafePathAroundThreat() {
		if (BattleGlobals.Instance.debugBehaviors) {
			Debug.Log(gameObject.name + " decided there is no safe path around threat");
		}
		yield return TickResult.Fail;
	}

	public void SetThreat(Element element) {
		spottedThreat = element;
	}

	public void SetTarget(GameObject target) {
		spottedTarget = target;
	}

	/// <summary>
	/// Returns the next scripted waypoint in the list or null.
	/// </summary>
	/// <returns>The next scripted waypoint or null.</returns>
	protected ScriptedWaypoint GetNextScriptedWaypoint() {
		if (scriptedWaypoints != null && scriptedWaypoints.Count > 0)
			return scriptedWaypoints[0];
		return null;
	}

	/// <summary>
	/// Returns the next scripted target in the list or null.
	/// </summary>
	/// <returns>The next scripted target or null.</returns>
	protected ScriptedTarget GetNextScriptedTarget() {
		if (scriptedTargets != null && scriptedTargets.Count > 0)
			return scriptedTargets[0];
		return null;
	}

	/// <summary>
	/// A timeUponArrival waypoint's endTime is a duration until the agent comes within 5 m of it on
	/// the flat, and then becomes an absolute time. Example: endTime 30 reached at 100 s becomes
	/// 130, and the waypoint expires at 130 s. Other waypoints hold an absolute endTime. Every
	/// waypoint in the list is checked, not just the first.
	/// </summary>
	private void PruneScriptedWaypoints() {
		List<ScriptedWaypoint> obsoleteScriptedWaypoints = null;
		foreach (ScriptedWaypoint wp in scriptedWaypoints) {
			if (wp.timeUponArrival && !wp.HasBeenReached) {
				Vector3 diff = wp.transform.position - xform.position;
				diff.y = 0.0f;
				if (diff.magnitude < 5.0f) {
					wp.HasBeenReached = true;
					wp.endTime = BattleGlobals.Instance.SimulationTimeTotal + wp.endTime;
					if (BattleGlobals.Instance.debugBehaviors) {
						Debug.Log(gameObject.name + " reached timeUponArrival new wp.endTime = " + wp.endTime);
					}
				}
			}
			if ((!wp.timeUponArrival || wp.HasBeenReached) && wp.endTime <= BattleGlobals.Instance.SimulationTimeTotal) {
				if (obsoleteScriptedWaypoints == null)
					obsoleteScriptedWaypoints = new List<ScriptedWaypoint>();
				obsoleteScriptedWaypoints.Add(wp);
				if (BattleGlobals.Instance.debugBehaviors) {
					Debug.Log(gameObject.name + " adding obsolete [" + wp.name + "]");
				}
			}
		}
		// Expired waypoints get a last-chance disembark and lose their cached random destination
		// before they are removed.
		if (obsoleteScriptedWaypoints != null) {
			foreach (ScriptedWaypoint wp in obsoleteScriptedWaypoints) {
				DisembarkIfNecessary(wp, true);
				scriptedWaypoints.Remove(wp);
				scriptedWaypointDestinations.Remove(wp);
			}
		}
	}

	private void PruneScriptedTargets() {
		List<ScriptedTarget> obsoleteScriptedTargets = null;
		foreach (ScriptedTarget target in scriptedTargets) {
			// A scripted target's endTime is an absolute simulation time. Expired targets are
			// gathered first and removed after the loop.
			if (target.endTime <= BattleGlobals.Instance.SimulationTimeTotal) {
				if (obsoleteScriptedTargets == null)
					obsoleteScriptedTargets = new List<ScriptedTarget>();
				obsoleteScriptedTargets.Add(target);
				if (BattleGlobals.Instance.debugBehaviors) {
					Debug.Log(gameObject.name + " adding obsolete target [" + target.name + "]");
				}
			}
		}
		if (obsoleteScriptedTargets != null) {
			foreach (ScriptedTarget target in obsoleteScriptedTargets) {
				scriptedTargets.Remove(target);
			}
		}
	}

	private void DisembarkIfNecessary(ScriptedWaypoint scriptedWp, bool isLastChance) {
		// A last-chance call always disembarks. Otherwise the agent disembarks only within 15 m of
		// the waypoint on the flat.
		if (scriptedWp.disembark) {
			// if we've run out of time, disembark right away
			if (isLastChance) {
				Disembark();
			}
			else {
				// since we can end up with some infantry that literally stops during the setup phase
				// (they get stuck or something, the AI is pretty awful) then it can take an awful long 
				// time for them to finally "catch up" to their riders, so some don't and the vehicle just 
				// idles on botched waypoints. so let's try making the vehicle sit there patiently until 
				// the soldier arrives. usually the unit will eventually timeout anyway.
				Vector3 offset = scriptedWp.transform.position - xform.position;
				offset.y = 0.0f;
				if (offset.magnitude <= 15.0f) {
					Disembark();
				}
			}
		}
	}

	/// <summary>
	/// Does nothing by default. Derived agents that carry passengers override it.
	/// </summary>
	protected virtual void Disembark() {
	}

	/// <summary>
	/// Returns false by default, so the base agent never stops its script to fight.
	/// </summary>
	protected virtual bool ShouldStandAndFight(Element e) {
		return false;
	}

	/// <summary>
	/// Returns Fail while still following the script and Success once the script is over. The
	/// tree can then fall through to free behavior when this action fails. Once isFollowingScript
	/// turns false, it never turns back on here.
	/// </summary>
	private IEnumerable<TickResult> FollowScript() {
		// Cleared on every call, so hiding lasts only while a waypoint is actively followed.
		element.IsHiding = false;
		if (isFollowingScript) {
			PruneScriptedWaypoints();
			PruneScriptedTargets();
			if (scriptedWaypoints == null || scriptedWaypoints.Count == 0) {
				isFollowingScript = false;
			}
			else {
				ScriptedWaypoint scriptedWp = GetNextScriptedWaypoint();
				if (scriptedWp == null) {
					isFollowingScript = false;
				}
				else {
					bool standAndFight = false;
					foreach (Element e in spotter.SpottedElements) {
						// One living, spotted enemy of another force that passes
						// ShouldStandAndFight is enough to halt movement for this tick.
						if (e.Force != element.Force && e.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead && e.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning && ShouldStandAndFight(e)) {
							standAndFight = true;
							break;
						}
					}
					if (standAndFight) {
						element.ClearWaypoints();
					}
					else {
						// Hides only when the waypoint asks for it and the unit has never been
						// suppressed.
						element.IsHiding = (!hasTakenFire && scriptedWp.hide);
						Command command = scriptedWp.command;
						if (command == Command.DoNothing) {
							// A DoNothing waypoint still moves the agent, using the agent's
							// default movement command.
							command = DefaultMovementCommand;
						}
						Vector3 destination = scriptedWp.transform.position;
						// The random point is drawn once per waypoint, at a uniform distance up to
						// randomRadius in a random direction. Example: radius 20 and a value of
						// 0.25 give 5 m. The cache keeps the point fixed across ticks.
						if (scriptedWp.randomRadius > 0.0f) {
							if (scriptedWaypointDestinations.ContainsKey(scriptedWp)) {
								destination = scriptedWaypointDestinations[scriptedWp];
							}
							else {
								float dist = (UnityEngine.Random.value * scriptedWp.randomRadius);
								Vector3 dir = Vector3.forward;
								Quaternion q = Quaternion.AngleAxis(UnityEngine.Random.value * 360.0f, Vector3.up);
								dir = q * dir;
								destination = scriptedWp.transform.position + (dir * dist);
								scriptedWaypointDestinations[scriptedWp] = destination;
							}
						}
						element.AddWaypoint(command, destination, true, true);
					}

					// if we're following this waypoint, we can't until we clear it
					DisembarkIfNecessary(scriptedWp, false);

					// The script ends when there is any contact, if the waypoint asks for that.
					if (scriptedWp.endScriptOnContact && spotter.HasContact) {
						isFollowingScript = false;
					}
					if (scriptedWp.endScriptOnHeavyThreat) {
						foreach (Element spottedElement in spotter.SpottedElements) {
							// Only vehicles and guns count as heavy threats, and only within 500 m
							// on the flat. This log runs even when behavior debugging is off.
							if (spottedElement.classification == Element.Classification.Vehicle || spottedElement.classification == Element.Classification.Gun) {
								Vector3 offset = spottedElement.xform.position - xform.position;
								offset.y = 0f;
								if (offset.magnitude <= 500.0f) {
									Debug.Log(gameObject.name + " breaking script due to contact " + spottedElement.gameObject.name + " at distance " + offset.magnitude);
									isFollowingScript = false;
									break;
								}
							}
						}
					}
				}
			}
		}

		if (isFollowingScript) {
			yield return TickResult.Fail;
		}
		else {
			yield return TickResult.Success;
		}
	}

	private IEnumerable<TickResult> ChooseLocation() {
		targetLocation = null;
		foreach (VictoryLocation vl in VictoryLocation.ActiveLocations) {
			// The strict comparison keeps the first location on ties. The action fails only when
			// no location is active.
			if (targetLocation == null || vl.victoryPoints > targetLocation.victoryPoints) {
				targetLocation = vl;
			}
		}
		if (targetLocation == null) {
			yield return TickResult.Fail;
		}
		else {
			yield return TickResult.Success;
		}
	}

	private IEnumerable<TickResult> Idle() {
		yield return TickResult.Success;
	}

	private IEnumerable<TickResult> CheckOccupation() {
		Vector3 offset = targetLocation.xform.position - xform.position;
		offset.y = 0.0f;
		// Occupied means within 90% of the location's radius on the flat.
		if (offset.magnitude < targetLocation.radius * 0.9f) {
			yield return TickResult.Success;
		}
		else {
			yield return TickResult.Fail;
		}
	}

	protected virtual IEnumerable<TickResult> StayWithinLocation() {
		// An agent that cannot move always succeeds. Otherwise it fails beyond half the radius.
		// Example: radius 100 fails beyond 50 m.
		if (!CanMove) {
			yield return TickResult.Success;
		}
		else {
			if (targetLocation == null) {
				yield return TickResult.Fail;
			}
			else {
				Vector3 offset = targetLocation.xform.position - xform.position;
				offset.y = 0.0f;
				if (offset.magnitude > targetLocation.radius * 0.5f) {
					yield return TickResult.Fail;
				}
				else {
					yield return TickResult.Success;
				}
			}
		}
	}

	/// <summary>
	/// Returns a weight of 0 or more. It takes the best armor threat among munitions in range (all
	/// of them when intendToClose), falls back to 0.05 for nearby or flanking threats, halves it if
	/// unspotted, zeroes it for unmanned guns, then scales it down linearly to zero at 1000 m.
	/// </summary>
	private float AssessThreat(Element threat, bool intendToClose) {
		float threatWeight = 0.0f;

		if (threat.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning && threat.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead) {
			bool flanking = false;
			if (intendToClose && targetLocation != null) {
				Vector3 directionToLocation = targetLocation.xform.position - xform.position;
				Vector3 directionToThreat = threat.xform.position - xform.position;
				directionToLocation.y = directionToThreat.y = 0f;
				directionToLocation = directionToLocation.normalized;
				directionToThreat = directionToThreat.normalized;
				// The y parts are zeroed first, so this is a flat dot product, and a positive
				// value means the threat lies within 90 degrees of the direction to the location.
				float dotDirection = (directionToLocation.x * directionToThreat.x) + (directionToLocation.y * directionToThreat.y) + (directionToLocation.z * directionToThreat.z);
				// target location is in the same general vicinity as the threat
				if (dotDirection > 0.0f) {
					flanking = true;
				}
			}

			float distSqr = (threat.xform.position - xform.position).sqrMagnitude;
			foreach (Munition munition in threat.AllMunitions) {
				// When closing in, every munition counts whatever its range. Otherwise only
				// munitions whose squared range times 1.1 covers the target count, which is about
				// 1.049 times the range. Example: 100 m range covers up to about 104.9 m.
				if (intendToClose || distSqr < munition.weapon.nominalMaxRangeSqr * 1.1f) {
					if (munition.armorThreatLevel > threatWeight) {
						threatWeight = munition.armorThreatLevel;
					}
				}
			}
			if (threatWeight == 0.0f) {
				if (flanking || (threat.classification == Element.Classification.Infantry && distSqr < infantryInterferenceDistanceSqr) || (threat.classification != Element.Classification.Infantry && distSqr < otherInterferenceDistanceSqr)) {
					threatWeight = 0.05f;
				}
			}
			if (!spotter.IsSpotted(threat)) {
				threatWeight *= 0.5f;
			}
			if (threat.classification == Element.Classification.Gun) {
				// Reads the gun's Vehicle component, so a gun element is expected to have one. A
				// gun with no living crew carries no threat.
				if (threat.GetComponent<Vehicle>().NumLivingOccupants == 0) {
					threatWeight = 0.0f;
				}
			}

			// scale threats that are far away down
			if (threatWeight > 0f) {
				if (distSqr > 1000f * 1000f)
					distSqr = 1000f * 1000f;
				// Example: at 500 m distSqr is 250000, so 1 - 0.25 = 0.75 multiplies the weight.
				// At 1000 m or more the weight becomes 0.
				threatWeight *= 1 - (distSqr / (1000f * 1000f));
			}

			if (BattleGlobals.Instance.debugBehaviors) {
				Debug.Log("Assessed threat against [" + gameObject.name + "] from [" + threat.gameObject.name + "] = " + threatWeight);
			}
		}

		return threatWeight;
	}
	
	/// <summary>
	/// Move by default. Used for DoNothing waypoints and for normal advances.
	/// </summary>
	protected virtual Command DefaultMovementCommand {
		get {
			return Command.Move;
		}
	}

	private IEnumerable<TickResult> ChooseIncomingThreatVector() {
		threatDirection = Vector3.zero;
		// Adds flat unit vectors toward each living enemy of another force, each weighted by
		// AssessThreat. Example: east with weight 0.6 and north with weight 0.2 sum to (0.6, 0,
		// 0.2), which normalizes to about (0.95, 0, 0.32).
		foreach (Element threat in BattleGlobals.Instance.GetPlayer(element.playerId).KnownSimulationObjects) {
			if (threat.Force != element.Force && threat.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead && threat.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning) {
				float weight = AssessThreat(threat, false);
				Vector3 offset = threat.xform.position - xform.position;
				offset.y = 0.0f;
				offset = offset.normalized * weight;
				threatDirection += offset;
			}
		}

		// The sum can be zero because no threats are known, because every weight is zero, or
		// because opposite threats cancel. It then falls back to the spotted threat, the spotted
		// target, the active locations, and finally a fixed world point.
		if (threatDirection == Vector3.zero) {
			if (spottedThreat != null) {
				threatDirection = spottedThreat.xform.position - xform.position;
			}
			else if (spottedTarget != null) {
				threatDirection = spottedTarget.transform.position - xform.position;
			}
			else if (VictoryLocation.AreAnyActive) {
				foreach (VictoryLocation vl in VictoryLocation.ActiveLocations) {
					Vector3 diff = vl.xform.position - xform.position;
					diff.y = 0.0f;
					threatDirection += diff.normalized;
				}
			}
			else {
				threatDirection = new Vector3(500.0f, 0.0f, 500.0f) - xform.position;
			}
		}
		threatDirection.y = 0.0f;
		// If the fallback is also zero, normalized stays zero, and UpdateFacing then leaves the
		// facing alone.
		threatDirection = threatDirection.normalized;
		hasUpdatedIncomingThreatVector = true;
		yield return TickResult.Success;
	}

	private IEnumerable<TickResult> OrientAgainstIncomingThreatVector() {
		// if we didn't do an assessment of the incoming threat due to doing other stuff in the behavior tree
		// do one now
		if (!hasUpdatedIncomingThreatVector) {
			// Runs the vector iterator to the end only when no action in this tick has computed it
			// yet.
			foreach (TickResult tr in ChooseIncomingThreatVector()) {
				if (tr != TickResult.Success) {
					break;
				}
			}
		}

		// A gun with a current target faces that target, and everything else faces the threat
		// vector.
		if (element.classification == Element.Classification.Gun && target != null) {
			Vector3 dir = target.xform.position - xform.position;
			dir.y = 0.0f;
			dir = dir.normalized;
			newDesiredStationaryFacing = dir;
		}
		else {
			newDesiredStationaryFacing = threatDirection;
		}
		yield return TickResult.Success;
	}

	private bool IsWithinEngagementRange(Element target) {
		bool isWithinEngagementRange = false;
		float distance = (target.xform.position - xform.position).magnitude;
		foreach (Munition munition in element.AllMunitions) {
			// Only munitions that still have ammunition count, within 90% of their range. Example:
			// a 500 m weapon reaches 450 m. Armor targets also need an armorThreatLevel of at
			// least 0.2.
			if (munition.numAvailable > 0 && distance < munition.weapon.nominalMaxRange * 0.9f) {
				if (target.targetType == Weapon.TargetType.Armor && munition.armorThreatLevel >= 0.2) {
					isWithinEngagementRange = true;
				}
				else if (target.targetType != Weapon.TargetType.Armor) {
					isWithinEngagementRange = true;
				}
			}
			if (isWithinEngagementRange) {
				break;
			}
		}
		return isWithinEngagementRange;
	}

	protected virtual bool CanReverse {
		get { return true; }
	}

	protected virtual bool CanMove {
		get { return true; }
	}

	private IEnumerable<TickResult> IdentifyThreat() {
		float maxWeight = 0.0f;
		interferingThreat = null;
		// An agent on overwatch never picks an interfering threat, so Engage cannot follow in this
		// tick.
		if (isOnOverwatch) {
			yield return TickResult.Fail;
		}
		else {
			foreach (Element spottedElement in spotter.SpottedElements) {
				float threatWeight = AssessThreat(spottedElement, true);
				float distanceToSpottedElement;
				Munition.Quadrant spottedQuadrant;

				// only threats we can both reach with our weapons and see are worth engaging
				if (!IsWithinEngagementRange(spottedElement) || !spotter.HasLOS(spottedElement.gameObject, spottedElement, true, out distanceToSpottedElement, out spottedQuadrant)) {
					threatWeight = 0.0f;
				}
				// Weights at or below 0.05 are ignored. Only threats roughly toward the objective
				// (a positive flat dot product) count.
				// targetLocation must be set.
				if (threatWeight > 0.05f && threatWeight > maxWeight) {
					Vector3 threatDiff = spottedElement.xform.position - xform.position;
					threatDiff.y = 0.0f;
					threatDiff = threatDiff.normalized;
					Vector3 locationDiff = targetLocation.xform.position - xform.position;
					locationDiff.y = 0.0f;
					locationDiff = locationDiff.normalized;
					float dot = threatDiff.x * locationDiff.x + threatDiff.z * locationDiff.z;
					if (dot > 0.0f) {
						maxWeight = threatWeight;
						interferingThreat = spottedElement;
					}
				}
			}
			if (interferingThreat != null) {
				if (BattleGlobals.Instance.debugBehaviors) {
					Debug.Log(gameObject.name + " chose threat [" + interferingThreat.gameObject.name + "]");
				}
				// The hook runs only when a threat has been chosen, before the action reports
				// success.
				OnThreatIdentified(interferingThreat);
				yield return TickResult.Success;
			}
			else {
				if (BattleGlobals.Instance.debugBehaviors) {
					Debug.Log(gameObject.name + " found no interfering threat");
				}
				yield return TickResult.Fail;
			}
		}
	}

	private IEnumerable<TickResult> FindSafePathToVictoryLocation() {
		// Uses the element's own CanMove, not the agent's CanMove property.
		if (element.CanMove) {
			yield return TickResult.Success;
		}
		else {
			yield return TickResult.Fail;
		}
	}

	private IEnumerable<TickResult> FollowSafePathToVictoryLocation() {
		// With contact, an agent on overwatch stops, and one with a partner bounds forward using
		// MoveFast. Without contact it advances with the default command. Every branch succeeds.
		if (spotter.HasContact && isOnOverwatch) {
			if (BattleGlobals.Instance.debugBehaviors) {
				Debug.Log(gameObject.name + " stopping for overwatch");
			}
			element.ClearWaypoints();
		}
		else if (spotter.HasContact && overwatchPartner != null) {
			if (BattleGlobals.Instance.debugBehaviors) {
				Debug.Log(gameObject.name + " bounding");
			}
			element.AddWaypoint(Command.MoveFast, targetLocation.xform.position, true, false);
		}
		else {
			if (BattleGlobals.Instance.debugBehaviors) {
				Debug.Log(gameObject.name + " walking");
			}
			element.AddWaypoint(DefaultMovementCommand, targetLocation.xform.position, true, false);
		}

		yield return TickResult.Success;
	}

	private IEnumerable<TickResult> IdentifySirenThreat() {
		sirenThreat = null;
		float bestWeight = 0f;
		foreach (Element threat in BattleGlobals.Instance.GetPlayer(element.playerId).KnownSimulationObjects) {
			if (BattleGlobals.Instance.debugBehaviors) {
				Debug.Log("Checking siren from " + gameObject.name + " to " + threat.gameObject.name);
			}
			// Opposing here means a different playerId, not a different Force.
			if (threat.playerId != element.playerId && threat.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning && threat.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead) {
				// The first candidate is taken whatever its weight, so all-zero weights still
				// produce a siren threat. Later candidates replace it only with a strictly higher
				// weight.
				if (sirenThreat == null) {
					sirenThreat = threat;
                    bestWeight = AssessThreat(sirenThreat, false);
                }
				else {
					float weight = AssessThreat(threat, false);
					if (weight > bestWeight) {
						sirenThreat = threat;
						bestWeight = weight;
					}
				}
			}
		}
		if (sirenThreat == null) {
			if (BattleGlobals.Instance.debugBehaviors) {
				Debug.Log("No siren threat found by " + gameObject.name);
			}
			yield return TickResult.Fail;
		}
		else {
			if (BattleGlobals.Instance.debugBehaviors) {
				Debug.Log("Siren threat for " + gameObject.name + " is " + sirenThreat.gameObject.name);
			}
			yield return TickResult.Success;
		}
	}

	bool IsFiringPosition(Vector3 position, Element target) {
		// Snaps the point to the terrain, checks that the element could stand there, then tests
		// line of fire from 0.5 m above the ground.
		position.y = BattleGlobals.Instance.Heightfield.GetElevation(position);
		bool firingPositionValid = !element.IsPositionBlocked(position);
		position.y += 0.5f;
		return firingPositionValid && HasLOF(position, target);
	}

	private bool IsDangerous(Vector3 fromPos) {
		bool isDangerous = false;
		// A point is dangerous when any living known element of another player is within 40 m for
		// infantry or 50 m for others, measured on the flat.
		foreach (Element um in BattleGlobals.Instance.GetPlayer(element.playerId).KnownSimulationObjects) {
			if (um.playerId != element.playerId && um.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead && um.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning) {
				float dangerousDist = 0f;
				if (um.classification == Element.Classification.Infantry) {
					dangerousDist = dangerousInfantryDist;
				}
				else {
					dangerousDist = dangerousOtherDist;
				}

				Vector3 offset = um.xform.position - fromPos;
				offset.y = 0.0f;
				if (offset.magnitude <= dangerousDist) {
					isDangerous = true;
					break;
				}
			}
		}
		return isDangerous;
	}

	private bool IsBetterFiringPosition(Vector3 candidatePos, Vector3 fromPos, Element targetToPositionAgainst, ref float bestDistance) {
		bool foundBetterDist = false;
		// The cost is the flat distance from fromPos plus the flat distance from the agent. The
		// current firingPosition costs only 1, so it usually keeps winning. Example: 30 m plus 20
		// m costs 50, and 1050 for a vehicle when that point is dangerous.
		if (CanMove && IsFiringPosition(candidatePos, targetToPositionAgainst)) {
			float locationDist = 0f;
			if (Utility.AreEqual2D(candidatePos, firingPosition)) {
				locationDist = 1.0f;
			}
			else {
				// positions the same distance away that we have now are bad, so 
				// mirror image doesn't flip flop, we prefer to go to the position
				// closer to where we want to go
				Vector3 diff = candidatePos - fromPos;
				diff.y = 0.0f;
				locationDist = diff.magnitude;
				// we also want to take into account how long it will take us to get back there (slightly)
				diff = candidatePos - xform.position;
				diff.y = 0.0f;
				locationDist += diff.magnitude;
			}

			if (element.classification == Element.Classification.Vehicle || element.classification == Element.Classification.SoftVehicle) {
				if (IsDangerous(candidatePos)) {
					locationDist += 1000.0f;					
				}
			}

			// bestDistance is passed by ref and lowered only on a strict improvement, so an equal
			// cost later keeps the earlier candidate.
			if (locationDist < bestDistance) {
				bestDistance = locationDist;
				foundBetterDist = true;
			}
		}
		return foundBetterDist;
	}

	bool HasLOF(Vector3 fromPos, Element target) {
		float dist;
		Munition.Quadrant quadrant;
		return spotter.HasLOS(fromPos, target.gameObject, target, true, out dist, out quadrant);
	}

	private IEnumerable<TickResult> FindSafePathToSirenThreat() {
		yield return TickResult.Success;
	}

	protected virtual IEnumerable<TickResult> FollowSafePathToSirenThreat() {
		if (!CanMove) {
			yield return TickResult.Success;
		}
		else {
			if (BattleGlobals.Instance.debugBehaviors) {
				Debug.DrawLine(xform.position, firingPosition, Color.blue);
			}

			// Stops once the agent is at the firing position in 2D. Otherwise it keeps re-issuing
			// a waypoint to it. firingPosition must come from an earlier search.
			if (Utility.AreEqual2D(xform.position, firingPosition)) {
				element.ClearWaypoints();
			}
			else {
				element.AddWaypoint(DefaultMovementCommand, firingPosition, true, false);
			}
			yield return TickResult.Success;
		}
	}

	private IEnumerable<TickResult> DestroySirenThreat() {
		bool hasAmmo = false;
		foreach (Munition munition in element.gameObject.GetComponentsInChildren<Munition>()) {
			if (munition.numAvailable > 0) {
				// Against vehicles, only munitions with armorPriority above zero count. Against
				// anything else, any munition with ammunition left counts.
				if (sirenThreat.classification == Element.Classification.Vehicle) {
					if (munition.armorPriority > 0) {
						hasAmmo = true;
						break;
					}
				}
				else {
					hasAmmo = true;
					break;
				}
			}
		}

		if (hasAmmo) {
			// Override script targeting weapon control
			if (GetNextScriptedTarget() == null && spotter.HasSpotted(sirenThreat)) {
				newDesiredStationaryFacing = sirenThreat.xform.position - xform.position;
				simObject.SetTarget(sirenThreat.gameObject);
				target = sirenThreat;
				if (BattleGlobals.Instance.debugBehaviors) {
					Debug.Log(gameObject.name + " targetting siren threat " + sirenThreat.gameObject.name);
				}
				selectedWeaponsTarget = sirenThreat.gameObject;
				spotter.ControlTarget = false;
			}
			yield return TickResult.Success;
		}
		else {
			yield return TickResult.Fail;
		}
	}

	private IEnumerable<TickResult> FindFiringPositionForTarget(Element targetToPositionAgainst, Vector3 fromPos, float radius) {
		TickResult result = TickResult.Fail;
		if (CanMove) {
			// The current spot is accepted when it is a valid firing position and no enemy is
			// close to it.
			if (IsFiringPosition(xform.position, targetToPositionAgainst) && !IsDangerous(xform.position)) {
				if (BattleGlobals.Instance.debugBehaviors) {
					Debug.Log(gameObject.name + " already in firing position " + firingPosition);
				}
				firingPosition = xform.position;
				isUsingFiringPosition = true;
				result = TickResult.Success;

            } else {
				if (BattleGlobals.Instance.debugBehaviors) {
					Debug.Log(gameObject.name + " not yet in firing position");
				}
				float minLocationDist = float.MaxValue;
				Vector3 candidatePos = Vector3.zero;
				bool isEvenColumn = true;
				// Searches a square of side 2 × radius around fromPos in 5 m steps, with every
				// other column shifted by 2.5 m. Example: radius 70 checks about 830 points, each
				// with a terrain lookup, a use check and a line-of-sight test.
				for (float x = fromPos.x - radius; x <= fromPos.x + radius; x += 5) {
					for (float z = isEvenColumn ? fromPos.z - radius : fromPos.z - radius + 2.5f; z <= fromPos.z + radius; z += 5) {
						candidatePos.x = x;
						candidatePos.z = z;
						candidatePos.y = BattleGlobals.Instance.Heightfield.GetElevation(candidatePos);
						if (!BattleGlobals.Instance.Conductor.IsFiringPositionInUse(candidatePos) && IsBetterFiringPosition(candidatePos, fromPos, targetToPositionAgainst, ref minLocationDist)) {
							// Each strict improvement overwrites firingPosition, so the value left
							// at the end is the lowest-cost candidate.
							firingPosition = candidatePos;
							isUsingFiringPosition = true;
							result = TickResult.Success;
						}
					}
					isEvenColumn = !isEvenColumn;
				}
			}
			if (BattleGlobals.Instance.debugBehaviors && result != TickResult.Success) {
				Debug.Log(gameObject.name + " failed to find a firing position");
			}
		}
		// Fails without searching when the agent cannot move.
		yield return result;
	}
}
