/*
 * Drives one infantry soldier through a battle, both while the simulation runs and while its
 * results are shown live or replayed. During simulation, SimulationUpdate seats the soldier in any
 * vehicle, checks for close combat and death, then navigates or turns it, updates fatigue and
 * voice cues, and finally calls DetermineBehaviorState. That method sets the behavior state,
 * weapon positions, aim point and hit collider. SimulationLateUpdate records a tracker snapshot,
 * and Update later reads either live state or those snapshots to set visibility, position, facing
 * and animation. Voice snapshots are queued during simulation, handed to BattleGlobals when it
 * ends, and replayed by playback time. Update and the simulation methods rely on fields that
 * InitializeRegisteredSimulationObject assigns, so it must run before them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CombatMissionCommon;

/// <summary>
/// Navigator is the component that moves the soldier; this class feeds it speeds and turning
/// through the INavigableObject members further down.
/// </summary>
[RequireComponent(typeof(Navigator))]
public class Soldier : MonoBehaviour, INavigableObject, ISimulationObject, ISimulator
{
	/// <summary>
	/// Top speed in units per second. MaxPossibleSpeed and MaxNavigationSpeed derive their caps
	/// from it, and DetermineBehaviorState treats per-step motion above 35% of it as running.
	/// </summary>
	public float maxSpeed = 1.5f;
	/// <summary>
	/// Every Animation in this array is driven with the same clip name. Element 0 alone supplies
	/// the ProneShoot length, and transport clips are used only if all of them have TransportIdle.
	/// </summary>
	public Animation[] bipedAnimations;
	/// <summary>
	/// Optional. When set, SetBipedAnimation swaps its material between the prone and generic
	/// impostor materials.
	/// </summary>
	public MeshRenderer impostorBillboardRenderer;
	public Material genericImpostorMaterial;
	public Material proneImpostorMaterial;
	/// <summary>
	/// The value -1 is a sentinel that is replaced at initialization. Afterwards it is subtracted
	/// from terrain elevation whenever the soldier is snapped to the ground.
	/// </summary>
	public float originHeight = -1.0f;
	/// <summary>
	/// Kept in 0..1 by a clamp in SimulationUpdate. Above 0.25 it makes the soldier crouch, above
	/// 0.5 it cuts max speed to 65%, and it lowers weapon accuracy by up to 0.2.
	/// </summary>
	public float fatigue = 0.0f;
	/// <summary>
	/// Only one of the three stance colliders is active at a time; the CurrentColliderStance setter
	/// switches them.
	/// </summary>
	public BoxCollider standingCollider;
	public BoxCollider kneelingCollider;
	public BoxCollider proneCollider;
	public Transform xform;
	/// <summary>
	/// Forces the prone branch in DetermineBehaviorState and marks weapons as traversing whenever
	/// the navigator is not idle.
	/// </summary>
	public bool isDeployable = false;
	/// <summary>
	/// Dedicated crew ignore suppression and do not auto-face when idle. Their weapons start each
	/// simulation with the safety on, and in a vehicle they always face along the slot.
	/// </summary>
	public bool isDedicatedCrew = false;
	/// <summary>
	/// Clip pools for voice cues; PlayVoiceClip picks one at random. A null or empty move,
	/// fast-move, spot or suppression pool stops that cue from being queued at all.
	/// </summary>
	public AudioClip[] moveClips;
	public AudioClip[] moveFastClips;
	public AudioClip[] panicClips;
	public AudioClip[] rallyClips;
	public AudioClip[] spotClips;
	public AudioClip[] suppressionClips;
	
	private OrientableItem orientableItem;
	private SimulationTracker tracker;
	private Element element;
	private VisibilityManager visibilityManager;
	/// <summary>
	/// Buffers filled through out parameters by tracker.GetPositionSnapshot during playback.
	/// </summary>
	private Vector3 playbackPos;
	private Vector3 playbackFacing;
	/// <summary>
	/// A negative value means the soldier has not fired yet; the isShooting test requires it to be
	/// at least 0.
	/// </summary>
	private float previousShootTime = -1.0f;
	private float currentSpeed = 0.0f;
	private Element threat;
	private Spotter spotter;
	/// <summary>
	/// Once the main animation path in Update has run, the fallback idle choice for frames without
	/// data is no longer applied.
	/// </summary>
	private bool hasPlaybackSetAnimation = false;
	private ElementComponent soldierComponent;
	/// <summary>
	/// Holds the logical name passed to SetBipedAnimation, before the idle or death substitution,
	/// so repeated requests for the same name are skipped.
	/// </summary>
	private string currentAnimationName;
	private GameObject target;
	/// <summary>
	/// Cleared at the start of each living SimulationUpdate, set by several turning and movement
	/// checks, then pushed to every weapon.
	/// </summary>
	private bool isTraversing = false;
	private Weapon[] weapons;
	private float shootAnimationLength;
	/// <summary>
	/// Random 0..5 second shift added to looping clips so soldiers of the same type do not animate
	/// in lockstep.
	/// </summary>
	private float loopingAnimationsOffset;
	private Navigator navigator;
	/// <summary>
	/// Last behavior state that changed the collider. It also makes a soldier who was prone stay
	/// prone while he has line of fire.
	/// </summary>
	private BehaviorStateSnapshot.BehaviorState previousBehaviorState = BehaviorStateSnapshot.BehaviorState.Idle;
	private ForwardObserver forwardObserver;
	/// <summary>
	/// Set while a vehicle that requires occupants holds the weapon safeties on, so they are
	/// released once after leaving it.
	/// </summary>
	private bool wasHoldingFireInVehicle = false;
	/// <summary>
	/// Simulation time of this soldier's last close combat. Other soldiers read it to avoid being
	/// hit twice within 2 seconds.
	/// </summary>
	private float previousCloseCombatTime = 0.0f;
	private float previousCheckCloseCombatTime = 0.0f;
	/// <summary>
	/// Position at the previous DetermineBehaviorState call; the horizontal distance from it
	/// decides walking or running.
	/// </summary>
	private Vector3 previousPos;
	/// <summary>
	/// Idle and death clip variants chosen at random in Start and substituted in SetBipedAnimation.
	/// </summary>
	private string standIdleNameToUse;
	private string deathNameToUse;
	private Element closeAssaultTargetElement = null;
	/// <summary>
	/// Broken flag from the previous frame, compared in Update so the broken and rallied
	/// announcements fire only on a change.
	/// </summary>
	private bool wasBrokenDuringPlayback = false;
	/// <summary>
	/// Playback time at the previous Update, used to announce only while playback moves forward.
	/// </summary>
	private float previousPlaybackTime = 0.0f;
	private bool hasTransportAnimations = false;
	/// <summary>
	/// Aim point captured before any stance scaling; DetermineBehaviorState always scales from this
	/// copy, never from the current value.
	/// </summary>
	private Vector3 origAimPoint;
	private List<Renderer> renderers;
	/// <summary>
	/// These voice timers start at float.MinValue, so the first time-since check yields a huge
	/// positive gap and the first cue is allowed.
	/// </summary>
	private float previousWaypointVoiceTime = float.MinValue;
	private float previousSuppressionVoiceTime = float.MinValue;
	private float previousSpotVoiceTime = float.MinValue;
	/// <summary>
	/// Voice cues with their simulation times. They are filled during simulation, recorded when it
	/// ends, and replayed in Update.
	/// </summary>
	private List<VoiceSnapshot> voiceSnapshots = new List<VoiceSnapshot>();
	/// <summary>
	/// Last close-assault roll time. Close assault rolls against a vehicle at most every 3 seconds,
	/// and the CloseAssault state lasts 2 seconds after each roll.
	/// </summary>
	private float previousCloseAssaultTime = float.MinValue;
	/// <summary>
	/// One message object is reused for every networked voice cue once it is created.
	/// </summary>
	private VoiceMessage voiceMessage;
	private ColliderStance colliderStance = ColliderStance.Stand;
	
	/// <summary>
	/// Becomes false after Update switches shadow casting and receiving off on all cached
	/// renderers, so the switch happens once.
	/// </summary>
	private bool areShadowsVisible = true;

	/// <summary>
	/// Links the Element back to this soldier, caches renderers, and adds networking components for
	/// realtime network games.
	/// </summary>
	private void Awake()
	{
		element = GetComponent<Element>();
		if (element == null)
		{
			Debug.LogError("Soldier " + gameObject.name + " has no Element component!");
		}
		else
		{
			element.SimulationObject = this;
		}
		xform = transform;
		// Both skinned and plain mesh renderers in the hierarchy are collected for the one-time
		// shadow switch in Update.
		renderers = new List<Renderer>(GetComponentsInChildren<SkinnedMeshRenderer>());
		renderers.AddRange(GetComponentsInChildren<MeshRenderer>());

		// In a realtime network game the host adds a broadcaster and every other peer adds the
		// receiving side.
		if(Globals.Instance.ConnectionType != CombatMissionCommon.ConnectionType.None && Globals.Instance.IsRealtime)
		{
			if (Globals.Instance.IsHost)
				gameObject.AddComponent(typeof(DeadReckonBroadcaster));
			else
				gameObject.AddComponent(typeof(DeadReckoner));
		}
	}

    /// <summary>
    /// Registers the element with the battle each time the component is enabled, if a battle is
    /// present.
    /// </summary>
    private void OnEnable()
    {
        if(BattleGlobals.Instance != null)
            BattleGlobals.Instance.RegisterSimulationObject(element);
    }

	void Start()
    {
        // Start also registers the element with the battle when one exists.
        if(BattleGlobals.Instance != null)
            BattleGlobals.Instance.RegisterSimulationObject(element);
        else //Running from Test scene
        {
            // Without BattleGlobals, initialization is run directly here instead.
            InitializeRegisteredSimulationObject();
        }
		
		// Even split between the two standing idle variants.
		float roll = Random.value;
		if (roll < 0.5f)
		{
			standIdleNameToUse = "StandIdleLooking";
		}
		else
		{
			standIdleNameToUse = "StandIdleNormal";
		}
		
		roll = Random.value;
		// Rolls below 0.33 pick ShotInChest, below 0.66 QuickDeath, and the rest DeathDrop; a roll
		// of 0.5, for example, gives QuickDeath.
		if (roll < 0.33f)
		{
			deathNameToUse = "ShotInChest";
		}
		else if (roll < 0.66f)
		{
			deathNameToUse = "QuickDeath";
		}
		else
		{
			deathNameToUse = "DeathDrop";
		}

        // Starts with only the standing collider active.
        CurrentColliderStance = ColliderStance.Stand;
	}
	
	/// <summary>
	/// Caches sibling components, grounds and orients the soldier, builds the tracker and hooks
	/// spotter events. Update and the simulation methods assume it has run.
	/// </summary>
	public void InitializeRegisteredSimulationObject()
    {
		forwardObserver = GetComponent<ForwardObserver>();
		
		navigator = GetComponent<Navigator>();
		if (navigator == null)
		{
			Debug.LogError("Navigator component missing on object with Soldier component!");
		}
		// The navigator calls back into this soldier for speed limits, acceleration, turn rate and
		// turning.
		navigator.NavObject = this;

		// The message goes to this object and its children, so other components that define
		// SetLoopingAnimationsOffset get the same random 0..5 offset.
		BroadcastMessage("SetLoopingAnimationsOffset", Random.value * 5.0f, SendMessageOptions.DontRequireReceiver);

		// -1 means the origin height is taken from where the soldier stands on the terrain.
		if (Mathf.Abs(originHeight - -1.0f) < 0.01f)
		{
			originHeight = xform.position.y - BattleGlobals.Instance.Heightfield.GetElevation(xform.position.x, xform.position.z);
		}
		
		if(BattleGlobals.Instance != null)
        {		
			orientableItem = GetComponent<OrientableItem>();
			// Aligns the transform with the logical Facing by looking at a point 7 units ahead,
			// the same idiom used wherever facing changes.
			xform.LookAt(xform.position + orientableItem.Facing * 7.0f, Vector3.up);
			visibilityManager = GetComponent<VisibilityManager>();
			// Captured here, before DetermineBehaviorState first scales the element's aim point.
			origAimPoint = element.aimPoint;
			spotter = GetComponent<Spotter>();
            soldierComponent = GetComponent<ElementComponent>();
			weapons = GetComponentsInChildren<Weapon>();
			// Set Each Weapon a unique Weapon ID
			int wep_num = 1;
			foreach ( Weapon wp in weapons )
				wp.WeaponId = wep_num++;

			// The element shares this tracker, which records simulation snapshots and plays them
			// back.
			tracker = new SimulationTracker(orientableItem, element);
			element.Tracker = tracker;
			// Snaps the soldier to terrain elevation minus originHeight.
			xform.position = new Vector3(xform.position.x, BattleGlobals.Instance.Heightfield.GetElevation(xform.position.x, xform.position.z) - originHeight, xform.position.z);

			// The ProneShoot length from the first animation sets how long after a shot
			// DetermineBehaviorState still reports shooting; it falls back to 1 second when the
			// clip is missing.
			AnimationClip shootingClip = bipedAnimations[0].GetClip("ProneShoot");
			if (shootingClip != null)
			{
				shootAnimationLength = shootingClip.length;
			}
			else
			{
				shootAnimationLength = 1.0f;
			}
			
			// see if this soldier type has transport animations
			hasTransportAnimations = true;
			
			// A single animation without TransportIdle disables transport clips for this soldier.
			foreach (Animation anim in bipedAnimations)
			{
				if (anim["TransportIdle"] == null)
				{
					hasTransportAnimations = false;
					break;
				}
			}
			
			// A null threat clears the stored threat; any other value goes through SetThreat,
			// which may also queue a spot voice cue.
			spotter.OnThreatSpotted += (threat) => {
				if (threat == null)
				{
					ClearThreat();
				}
				else
				{
					SetThreat(threat);
				}
			};

			// A null target clears it on the soldier and on every weapon; a non-null one is stored
			// and passed to all weapons.
			spotter.OnTargetPicked += (target) => {
				if (target == null)
				{
					ClearTarget();
				}
				else
				{
					SetTarget(target);
				}
			};
			
			if (isDedicatedCrew)
			{
				element.IgnoreSuppression = true;
				element.IsDedicatedCrew = isDedicatedCrew;
			}
		}

		// Seeds the motion baseline so the first DetermineBehaviorState does not measure movement
		// from the origin.
		previousPos = xform.position;
	}
	
	/// <summary>
	/// Places the soldier or its group at scenario start. Only an ungrouped soldier or a group
	/// leader acts, and the leader places every member. It disembarks from any vehicle, occupies
	/// nearby buildings with room, boards a friendly vehicle within 6 units, and on foot arranges a
	/// formation.
	/// </summary>
	public void InitializeScenario()
	{
		if (element.Group == null || element.IsLeader)
        {
			if (element.OccupiedVehicle != null)
			{
				Vehicle vehicle = element.OccupiedVehicle;
				vehicle.Disembark(element);
				
				if (element.Group != null)
				{
					foreach (Element groupMember in element.Group.Elements)
					{
						if (groupMember != element)
						{
							vehicle.Disembark(groupMember);
						}
					}					
				}
			}
			
			// Searches the Building layer within 6 units. The mask is the single bit for that
			// layer.
			foreach (Collider buildingColl in Physics.OverlapSphere(xform.position, 6.0f, (1 << LayerMask.NameToLayer("Building"))))
			{
				Building building = Utility.GetComponentInParents(buildingColl.gameObject, typeof(Building)) as Building;
				
				if (building != null)
				{
					// The building must fit the whole group, or one for an ungrouped soldier; a
					// four-man group needs NumVacancies of at least 4.
					if (building.NumVacancies >= (element.Group != null ? element.Group.NumMembers : 1))
					{
						element.OccupyBuilding(building);
						element.DeployInBuilding();
						
						if (element.Group != null)
						{
							foreach (Element groupMember in element.Group.Elements)
							{
								if (groupMember != element)
								{
									groupMember.OccupyBuilding(building);
									groupMember.DeployInBuilding();
								}
							}
						}
					}
				}
				
			}
			
			// Looks for a friendly vehicle element with a free seat whose horizontal distance is
			// under 6 units.
			foreach (Element otherElement in BattleGlobals.Instance.ActiveElements)
            {
				if (otherElement.Force == element.Force && otherElement.GetComponent<Vehicle>() != null)
				{
					Vehicle vehicleElement = otherElement.GetComponent<Vehicle>();
		  			if (vehicleElement != null && vehicleElement.HasVacancy)
					{
                        Vector3 offset = otherElement.xform.position - xform.position;
                        // Height is ignored so that only horizontal distance counts toward the
                        // 6-unit limit.
                        offset.y = 0;
						if (offset.magnitude < 6)
						{
							if (vehicleElement.Embark(element))
							{
								// After the leader boards, the vehicle runs its own scenario setup
								// and the leader is moved onto its slot.
								vehicleElement.InitializeScenario();
								xform.position = element.OccupiedSlot.xform.position;
								xform.eulerAngles = element.OccupiedSlot.xform.eulerAngles;
							}
							
							// Each other member tries to board separately and is moved to its slot
							// only when the vehicle accepts it.
							if (element.Group != null)
							{
								foreach (Element groupMember in element.Group.Elements)
								{
									if (groupMember != element)
									{
										if (vehicleElement.Embark(groupMember))
										{
											groupMember.xform.position = groupMember.OccupiedSlot.xform.position;
											groupMember.xform.eulerAngles = groupMember.OccupiedSlot.xform.eulerAngles;
										}
									}
								}					
							}
							
							// Only the first vehicle close enough is used.
							break;
						}
						
					}
					
				}
				
			}
			
			// Applies only when the leader ended up neither in a vehicle nor in a building:
			// formation placement, then all members take the leader's facing.
			if (element.OccupiedVehicle == null && element.OccupiedBuilding == null)
            {
                AssumeDefaultSetupStance();
				xform.LookAt(xform.position + orientableItem.Facing * 7.0f, Vector3.up);

				if (element.Group != null)
                {
					foreach (Element groupMember in element.Group.Elements)
                    {
						if (groupMember != element)
                        {
							OrientableItem groupMemberOrientableItem = groupMember.GetComponent<OrientableItem>();
							groupMemberOrientableItem.Facing = this.orientableItem.Facing;
							groupMember.xform.LookAt(groupMember.xform.position + 
								groupMember.GetComponent<OrientableItem>().Facing * 7.0f, Vector3.up);
						}
					}
				}
			}
		}
	}

    /// <summary>
    /// Gives a group a line-abreast formation if it has none, then arranges it. An ungrouped
    /// soldier is left where it stands.
    /// </summary>
    public void AssumeDefaultSetupStance()
    {
        if (element.Group != null)
        {
            if (element.Group.CurrentFormation == null)
            {
                element.Group.CurrentFormation = new LineAbreastFormation(){ Group = element.Group };
            }
            element.Group.CurrentFormation.Arrange();
        }
    }

    #region INavigableObject Members
    /// <summary>
    /// Always returns zero and ignores assignments; the soldier's real facing is the Facing
    /// property.
    /// </summary>
    public Vector3 FaceDirection
    {
        get
        {
            return Vector3.zero;
        }
        set
        {
        }
    }
    #endregion

	/// <summary>
	/// Plays a random clip from the pool matching the cue type at the soldier's position. Types
	/// other than the four handled here play nothing.
	/// </summary>
	public void PlayVoiceClip(VoiceSnapshot.VoiceSnapshotType voiceSnapshotType)
	{
		if (voiceSnapshotType == VoiceSnapshot.VoiceSnapshotType.Move)
		{
			Utility.PlayAudioClip(Utility.GetRandomItem<AudioClip>(moveClips), xform.position, 1.0f, 4.0f, 100.0f);
		}
		else if (voiceSnapshotType == VoiceSnapshot.VoiceSnapshotType.MoveFast)
		{
			Utility.PlayAudioClip(Utility.GetRandomItem<AudioClip>(moveFastClips), xform.position, 1.0f, 4.0f, 100.0f);
		}
		else if (voiceSnapshotType == VoiceSnapshot.VoiceSnapshotType.Spot)
		{
			Utility.PlayAudioClip(Utility.GetRandomItem<AudioClip>(spotClips), xform.position, 1.0f, 4.0f, 100.0f);
		}
		else if (voiceSnapshotType == VoiceSnapshot.VoiceSnapshotType.Suppression)
		{
			Utility.PlayAudioClip(Utility.GetRandomItem<AudioClip>(suppressionClips), xform.position, 1.0f, 4.0f, 100.0f);
		}
	}
	
	
	public bool IsPendingReinforcement
	{
		get
		{
			return element.IsPendingReinforcement;
		}
	}
	
	/// <summary>
	/// Maps stance to weapon placement: inside a building or crouching gives Low, the prone states
	/// give Prone, anything else gives Normal. DetermineBehaviorState applies the same mapping.
	/// </summary>
	private void SetWeaponPositions()
	{
		for (int i = 0; i < weapons.Length; ++i)
		{
			if (element.OccupiedBuilding != null)
			{
				weapons[i].SetPosition(Weapon.LocalPosition.Low);
			}
			else if (element.BehaviorState == BehaviorStateSnapshot.BehaviorState.CrouchIdle || 
					 element.BehaviorState == BehaviorStateSnapshot.BehaviorState.CrouchShooting)
			{
				weapons[i].SetPosition(Weapon.LocalPosition.Low);
			}
			else if (element.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneIdle || 
					 element.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneShooting || 
					 element.BehaviorState == BehaviorStateSnapshot.BehaviorState.PronePanic)
			{
				weapons[i].SetPosition(Weapon.LocalPosition.Prone);
			}
			else
			{
				weapons[i].SetPosition(Weapon.LocalPosition.Normal);
			}
		}
	}
	
	/// <summary>
	/// A soldier outside a vehicle is dropped onto ground or bridge elevation, then its transform
	/// is turned to match its Facing.
	/// </summary>
	public void HandlePlaced()
	{
		if (element.OccupiedVehicle == null)
		{
			Vector3 placementPos = transform.position;
			placementPos.y = BattleGlobals.Instance.Heightfield.GetElevationIncludingBridges(placementPos.x, placementPos.z);
			xform.position = placementPos;
		}
		xform.LookAt(xform.position + orientableItem.Facing * 7.0f, Vector3.up);
	}
	
	/// <summary>
	/// Presentation each frame. It sets visibility, applies tracker snapshots during playback,
	/// announces broken or rallied changes, picks the animation and replays voice cues. It changes
	/// no simulation outcome.
	/// </summary>
	private void Update()
    {
        bool isRealtime = BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime;

        // Outside realtime and calculation, the tracker is moved to the total playback time before
        // any snapshot is read.
        if (!isRealtime && BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Calculation)
        {
            tracker.PlaybackTime = BattleGlobals.Instance.PlaybackTimeTotal;
        }

        // At game over every soldier is shown regardless of what is known about it.
        if (BattleGlobals.Instance.IsGameOver)
        {
            visibilityManager.IsVisible = true;
        }
        else
        {
            if (BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Calculation)
            {
                if (isRealtime)
                {
					if (Globals.Instance.ShouldDeadReckon)
					{
                        // With dead reckoning, only the local player's own soldiers are made
                        // visible here; others keep whatever visibility they already have.
                        if(element.playerId == BattleGlobals.Instance.LocalPlayer.Id)
                            visibilityManager.IsVisible = true;
					}
					else
					{
                        // Shown when not a pending reinforcement and either owned by the local
                        // player or known to that player.
                        visibilityManager.IsVisible = !element.IsPendingReinforcement &&                                                     
                                                     (element.playerId == BattleGlobals.Instance.LocalPlayer.Id ||
                                                     element.IsKnownToPlayer(BattleGlobals.Instance.LocalPlayer));
					}
                }
                else
                {
					// Without recorded data, only the local player's own soldiers that are not
					// pending reinforcement are shown.
					if (tracker.HasData)
					{
                        //Player.IsKnownTo(event.Enemy)) is handled in the tracker
						visibilityManager.IsVisible = !element.IsPendingReinforcement &&
													 (element.playerId == BattleGlobals.Instance.LocalPlayer.Id ||
													 tracker.IsKnown());
					}
					else
					{
						visibilityManager.IsVisible = !element.IsPendingReinforcement && element.playerId == BattleGlobals.Instance.LocalPlayer.Id;
					}
                }
            }

            if (BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Calculation)
            {
                // Runs in realtime when not paused, or in replay when the tracker has data.
                // Otherwise the fallback idle branch further down may run.
                if ((isRealtime && !BattleGlobals.Instance.IsRealTimePaused) || (!isRealtime && tracker.HasData))
                {
                    if (!isRealtime) // realtime position and facing already set
                    {
                        // typical position and facing
                        tracker.GetPositionSnapshot(out playbackPos.x, out playbackPos.y, out playbackPos.z,
                                                        out playbackFacing.x, out playbackFacing.y, out playbackFacing.z);
                        // The transform and facing are written only when they differ from the
                        // snapshot.
                        if (!Utility.AreEqual3D(xform.position, playbackPos))
                        {
                            xform.position = playbackPos;
                        }
                        if (!Utility.AreEqual2D(orientableItem.Facing, playbackFacing))
                        {
                            orientableItem.Facing = playbackFacing;
                            xform.LookAt(xform.position + orientableItem.Facing * 7.0f, Vector3.up);
                        }

                        BehaviorStateSnapshot snap = tracker.GetStateSnapshot();
                        // Missing snapshots mean Idle, with no suppression and not broken.
                        element.BehaviorState = (snap == null) ? BehaviorStateSnapshot.BehaviorState.Idle : snap.state;
                        element.Suppression = (snap == null) ? 0.0f : snap.suppression;
						element.IsBroken = (snap == null) ? false : snap.isBroken;
						
                    }
                    else if (Globals.Instance.ConnectionType != CombatMissionCommon.ConnectionType.None && Globals.Instance.ShouldDeadReckon)
                    {				
                        //position is handled in DeadReckoner						
						if (element.OccupiedVehicle != null && element.OccupiedSlot != null)
                        {                        
							PositionInVehicle();
                        }
						else if (element.OccupiedBuilding != null && element.OccupiedSlot != null)
						{
							xform.position = element.OccupiedSlot.transform.position;
						}
                    }

                    // do things for both realtime and replays
                    SetWeaponPositions();

                    // Announcements fire in realtime or only while playback time has moved forward
                    // since the last frame, and only for ungrouped soldiers or group leaders.
                    if (isRealtime || (BattleGlobals.Instance.PlaybackTime > previousPlaybackTime))
                    {
                        // handle brokenness change in realtime and playback simulations
                        if (element.Group == null || element.IsLeader)
                        {
                            if (element.IsBroken && !wasBrokenDuringPlayback)
                            {
                                element.Announce(LocalizationManager.Instance.GetString("AnnounceBroken"), xform.position);
                            }
                            else if (!element.IsBroken && wasBrokenDuringPlayback)
                            {
                                element.Announce(LocalizationManager.Instance.GetString("AnnounceRallied"), xform.position);
                            }
                        }
                    }
                    // Updated every frame, even when no announcement was allowed, so a later
                    // change is detected against the latest state.
                    wasBrokenDuringPlayback = element.IsBroken;

                    // pick soldier animation
                    BehaviorStateSnapshot.BehaviorState behaviorState = element.BehaviorState;
                    // For example, outside Playback a Moving state is shown as Idle and
                    // ProneShooting as ProneIdle.
                    if (!isRealtime && (
                        BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Playback ||
                        (Globals.Instance.ReplayFilename == null && BattleGlobals.Instance.PlaybackTime >= 59.99f)))
                    {
                        // no animation state data for assault playback and calculation, so needs hard conversions here
                        if (behaviorState == BehaviorStateSnapshot.BehaviorState.Moving ||
                            behaviorState == BehaviorStateSnapshot.BehaviorState.MovingFast ||
                            behaviorState == BehaviorStateSnapshot.BehaviorState.WalkShooting ||
                            behaviorState == BehaviorStateSnapshot.BehaviorState.Shooting)
                        {
                            behaviorState = BehaviorStateSnapshot.BehaviorState.Idle;
                        }
                        else if (behaviorState == BehaviorStateSnapshot.BehaviorState.GunCrewLoading ||
                                    behaviorState == BehaviorStateSnapshot.BehaviorState.GunCrewShooting)
                        {
                            behaviorState = BehaviorStateSnapshot.BehaviorState.GunCrewIdle;
                        }
                        else if (behaviorState == BehaviorStateSnapshot.BehaviorState.ProneShooting)
                        {
                            behaviorState = BehaviorStateSnapshot.BehaviorState.ProneIdle;
                        }
                        else if (behaviorState == BehaviorStateSnapshot.BehaviorState.CrouchShooting)
                        {
                            behaviorState = BehaviorStateSnapshot.BehaviorState.CrouchIdle;
                        }
                    }

                    // Maps behavior state to a logical clip name. StandIdleLooking and Die are
                    // later swapped for this soldier's chosen variants.
                    if (behaviorState == BehaviorStateSnapshot.BehaviorState.Moving)
                    {
                        SetBipedAnimation("Walk");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.MovingFast)
                    {
                        SetBipedAnimation("LightJog");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.Dead ||
                                behaviorState == BehaviorStateSnapshot.BehaviorState.Burning)
                    {
                        SetBipedAnimation("Die");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.CrouchIdle)
                    {
                        SetBipedAnimation("KneelIdle");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.ProneIdle)
                    {
						if (element.IsBroken)
						{
							SetBipedAnimation("ProneCower");
						}
						else
						{
							SetBipedAnimation("ProneIdle");
						}
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.CrouchShooting)
                    {
                        SetBipedAnimation("KneelShoot");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.ProneShooting)
                    {
                        SetBipedAnimation("ProneShoot");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.PronePanic)
                    {
                        SetBipedAnimation("CowerIdle");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.WalkShooting)
                    {
                        SetBipedAnimation("WalkSlow");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.Shooting)
                    {
                        SetBipedAnimation("StandShoot");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.Spotting)
                    {
                        SetBipedAnimation("BinocKneelIdle");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.CloseAssault)
                    {
                        SetBipedAnimation("CloseAssault");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.PassengerIdle)
                    {
                        if (hasTransportAnimations)
                        {
                            SetBipedAnimation("TransportIdle");
                        }
                        else
                        {
                            SetBipedAnimation("KneelIdle");
                        }
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.PassengerGunnerIdle)
                    {
                        SetBipedAnimation("TransportMGIdle");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.PassengerGunnerShooting)
                    {
                        SetBipedAnimation("TransportMGFire");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.PassengerDrive)
                    {                        
                        SetBipedAnimation("TransportDrive");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.PassengerGunnerDead ||
                             behaviorState == BehaviorStateSnapshot.BehaviorState.PassengerDriveDead ||
                             behaviorState == BehaviorStateSnapshot.BehaviorState.PassengerDead)
                    {
                        SetBipedAnimation("TransportDeath1");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.GunCrewIdle)
                    {
                        SetBipedAnimation("GunCrewKneelIdle");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.GunCrewLoading)
                    {
                        SetBipedAnimation("GunCrewReload");
                    }
                    else if (behaviorState == BehaviorStateSnapshot.BehaviorState.GunCrewShooting)
                    {
                        SetBipedAnimation("GunCrewFire");
                    }
                    else
                    {
                        // Idle and any state not listed above: forward observers kneel with
                        // binoculars, others stand.
                        if (forwardObserver != null)
                        {
                            SetBipedAnimation("BinocKneelIdle");
                        }
                        else
				        {
					        SetBipedAnimation("StandIdleLooking");
				        }
                    }                    

                    // From now on the no-data fallback below is skipped.
                    hasPlaybackSetAnimation = true;
                }
                else if (!hasPlaybackSetAnimation)
                {
                    // Fallback pose before any data has been applied: gun crews kneel, with the
                    // leader using binoculars; passengers use the transport or kneel idle; hiding
                    // soldiers lie prone; others stand.
                    if (element.OccupiedVehicle != null)
                    {
						if (element.OccupiedVehicle.Element.classification == Element.Classification.Gun)
						{
                            if (element.IsLeader)
							    SetBipedAnimation("BinocKneelIdle");
                            else
                                SetBipedAnimation("GunCrewKneelIdle");
						}
						else if (hasTransportAnimations)
						{
							SetBipedAnimation("TransportIdle");
						}
						else 
						{
							SetBipedAnimation("KneelIdle");
						}
                    }
                    else if (element.IsHiding)
                    {
                        SetBipedAnimation("ProneIdle");
                    }
					else
					{
						SetBipedAnimation("StandIdleLooking");
					}
                }

                // When quality is not terrible, shadow casting and receiving are turned off on all
                // cached renderers the first time the soldier is visible.
                if (!BattleGlobals.Instance.IsTerribleQuality)
                {
                    if (visibilityManager.IsVisible && areShadowsVisible)
                    {
                        foreach (Renderer renderer in renderers)
                        {
                            renderer.castShadows = renderer.receiveShadows = false;
                        }
                        areShadowsVisible = false;
                    }
                }
            }
        }

        if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback)
        {
            // Each cue plays once when playback time reaches it. Scrubbing back before its time
            // clears HasPlayed so it plays again.
            for (int i = 0; i < voiceSnapshots.Count; ++i)
            {
                if (voiceSnapshots[i].Time <= BattleGlobals.Instance.PlaybackTimeTotal &&
                    !voiceSnapshots[i].HasPlayed)
                {
                    voiceSnapshots[i].HasPlayed = true;
                    PlayVoiceClip(voiceSnapshots[i].Type);
                }
                else if (voiceSnapshots[i].Time > BattleGlobals.Instance.PlaybackTimeTotal)
                {
                    voiceSnapshots[i].HasPlayed = false;
                }
            }
            previousPlaybackTime = BattleGlobals.Instance.PlaybackTime;
        }
        else if (!isRealtime)
        {
            // Outside playback and realtime, the playback baseline is reset and the broken flag
            // synced so no announcement fires on the next playback start.
            previousPlaybackTime = 0;
            wasBrokenDuringPlayback = element.IsBroken;
        }
    }

    public SimulationTracker Tracker
    {
        get
        {
            return tracker;
        }
    }

	/// <summary>
	/// Records the shot time. DetermineBehaviorState reports a shooting state until
	/// shootAnimationLength has passed.
	/// </summary>
	public void HandleShooting()
	{
		previousShootTime = BattleGlobals.Instance.SimulationTimeTotal;
	}

	/// <summary>
	/// Chooses the simulation behavior state. A dead soldier keeps Dead and nothing else changes.
	/// Vehicle occupants follow their slot and the vehicle's firing time. On foot the order of
	/// precedence is close assault, spotting, entering a building, running, walking, shooting,
	/// prone, crouching, then idle. Weapon placement and aim-point height are then set from the
	/// result.
	/// </summary>
	private void DetermineBehaviorState()
	{		
		if (element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead)
		{
			if (element.OccupiedVehicle != null)
			{
				BehaviorStateSnapshot.BehaviorState defaultBehaviorState;
				// A missing slot is logged and treated as a plain passenger.
				if (element.OccupiedSlot == null)
				{
					Debug.LogError("Soldier has OccupiedVehicle but no assigned slot!");
					defaultBehaviorState = BehaviorStateSnapshot.BehaviorState.PassengerIdle;
				}
				else
				{
					defaultBehaviorState = element.OccupiedSlot.defaultBehaviorState;
				}
					
				if (defaultBehaviorState == BehaviorStateSnapshot.BehaviorState.PassengerIdle)
				{
					// Passengers of a vehicle whose occupants can shoot crouch while the spotter
					// has contact.
					if (spotter.HasContact && element.OccupiedVehicle.occupantsCanShoot)
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.CrouchIdle;
					}
					else
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.PassengerIdle;
					}
				}
				else if (defaultBehaviorState == BehaviorStateSnapshot.BehaviorState.GunCrewLoading)
				{
                    // Loading shows only between 0.75 and 2 seconds after the vehicle fired. If it
                    // fired at t=10, the crew is idle at 10.5, loading at 11 and idle again at
                    // 12.5.
                    float timeSinceLastFire = BattleGlobals.Instance.SimulationTimeTotal - element.OccupiedVehicle.PreviousShootTime;

					if (timeSinceLastFire > 0.75f && timeSinceLastFire < 2.0f)
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.GunCrewLoading;
					}
					else
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.GunCrewIdle;
					}
				}
				else if (defaultBehaviorState == BehaviorStateSnapshot.BehaviorState.GunCrewShooting)
				{
                    float timeSinceLastFire = BattleGlobals.Instance.SimulationTimeTotal - element.OccupiedVehicle.PreviousShootTime;

					// Shooting shows for 2 seconds after the vehicle last fired, then the crew
					// returns to idle.
					if (timeSinceLastFire < 2.0f)
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.GunCrewShooting;
					}
					else
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.GunCrewIdle;
					}
				}
				else if (defaultBehaviorState == BehaviorStateSnapshot.BehaviorState.PassengerGunnerShooting ||
						 defaultBehaviorState == BehaviorStateSnapshot.BehaviorState.PassengerGunnerIdle)
				{
                    float timeSinceLastFire = BattleGlobals.Instance.SimulationTimeTotal - element.OccupiedVehicle.PreviousShootTime;

					if (timeSinceLastFire < 2.0f)
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.PassengerGunnerShooting;
					}
					else
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.PassengerGunnerIdle;
					}
					
				}
                else
                {
                    element.BehaviorState = defaultBehaviorState;
                }
			}
            else if (BattleGlobals.Instance.SimulationTimeTotal - previousCloseAssaultTime < 2.0f)
			{
				element.BehaviorState = BehaviorStateSnapshot.BehaviorState.CloseAssault;
			}
			else if (forwardObserver != null && forwardObserver.IsSpotting)
			{
				element.BehaviorState = BehaviorStateSnapshot.BehaviorState.Spotting;
			}
			else
			{
				// Because && binds tighter than ||, this reads: (was prone and has line of fire)
				// or deployable or suppressed above 0.01 or hiding or broken.
				bool prone = (previousBehaviorState == BehaviorStateSnapshot.BehaviorState.ProneIdle || previousBehaviorState == BehaviorStateSnapshot.BehaviorState.ProneShooting || previousBehaviorState == BehaviorStateSnapshot.BehaviorState.PronePanic) && spotter.HasLOF || isDeployable || element.Suppression > 0.01f ||  element.IsHiding || element.IsBroken; 
				bool crouching = !prone && (spotter.HasContact || fatigue > 0.25f);
				// Buildings that require crouching override both flags, so their occupants are
				// never prone here.
				if (element.OccupiedBuilding != null)
				{
					if (element.OccupiedBuilding.shouldOccupantsCrouch)
					{
						prone = false;
						crouching = true;
					}
				}
				
				// True while less than one shoot-animation length has passed since the last
				// HandleShooting.
				bool isShooting = previousShootTime >= 0.0f && (BattleGlobals.Instance.SimulationTimeTotal - previousShootTime) < shootAnimationLength;

                // The baseline is updated here, so each call measures horizontal motion since the
                // previous call.
                Vector3 positionDelta = xform.position - previousPos;
                previousPos = xform.position;
                positionDelta.y = 0;
                float distanceMoved = positionDelta.magnitude;

                // With maxSpeed 1.5 and a 0.1 frame time, running needs more than 0.0525 units of
                // movement per step and walking more than 0.001.
                bool isRunning = distanceMoved > (maxSpeed * 0.35f * BattleGlobals.Instance.SimulationFrameTime);
                bool isWalking = !isRunning && distanceMoved > 0.01f * BattleGlobals.Instance.SimulationFrameTime;

				// Entering a building always uses the walking states: WalkShooting with a target,
				// Moving without one.
				if (navigator.BuildingBeingEntered != null)
				{
					element.BehaviorState = (target != null) ? BehaviorStateSnapshot.BehaviorState.WalkShooting : BehaviorStateSnapshot.BehaviorState.Moving;
				}
				else if (isRunning)
				{
					element.BehaviorState = BehaviorStateSnapshot.BehaviorState.MovingFast;
				}
				else if (isWalking)
				{
					element.BehaviorState = (target != null) ? BehaviorStateSnapshot.BehaviorState.WalkShooting : BehaviorStateSnapshot.BehaviorState.Moving;
				}
				else if (isShooting)
				{
					if (prone)
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.ProneShooting;
					}
					else if (crouching)
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.CrouchShooting;
					}
					else
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.Shooting;
					}
				}
				else if (prone)
				{
					// followers get nervous if their leader stops moving, stop seeking cover, or starts seeking cover
					if (element.Group == null || element.IsLeader)
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.ProneIdle;
					}
					else if (BattleGlobals.Instance.SimulationTimeTotal - element.PreviousMoveTime > 0.5f)
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.ProneIdle;
					}
					else
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.Idle;
					}
				}
				else if (crouching)
				{
					// followers get nervous if their leader stops moving, stop seeking cover, or starts seeking cover
					if (element.Group == null || element.IsLeader)
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.CrouchIdle;
					}
					else if (BattleGlobals.Instance.SimulationTimeTotal - element.PreviousMoveTime > 0.5f)
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.CrouchIdle;
					}
					else
					{
						element.BehaviorState = BehaviorStateSnapshot.BehaviorState.Idle;
					}
				}
				else
				{
					element.BehaviorState = BehaviorStateSnapshot.BehaviorState.Idle;
				}
			}
			
			// Weapon placement follows the state just chosen, using the same mapping as
			// SetWeaponPositions.
			foreach (Weapon weapon in weapons)
			{
				if (element.OccupiedBuilding != null)
				{
					weapon.SetPosition(Weapon.LocalPosition.Low);
				}
				else if (element.BehaviorState == BehaviorStateSnapshot.BehaviorState.CrouchIdle || 
						 element.BehaviorState == BehaviorStateSnapshot.BehaviorState.CrouchShooting)
				{
					weapon.SetPosition(Weapon.LocalPosition.Low);
				}
				else if (element.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneIdle || 
						 element.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneShooting || 
						 element.BehaviorState == BehaviorStateSnapshot.BehaviorState.PronePanic)
				{
					weapon.SetPosition(Weapon.LocalPosition.Prone);
				}
				else
				{
					weapon.SetPosition(Weapon.LocalPosition.Normal);
				}
			}
			
			// Aim height is scaled from the captured original: prone or dead gives 25%, crouch or
			// close assault 50%. An original height of 1.6 becomes 0.4 or 0.8.
			if (element.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneIdle || 
				element.BehaviorState == BehaviorStateSnapshot.BehaviorState.PronePanic ||
				element.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneShooting ||
				element.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead)
			{
				element.aimPoint = new Vector3(origAimPoint.x, origAimPoint.y * 0.25f, origAimPoint.z);
			}
			else if (element.BehaviorState == BehaviorStateSnapshot.BehaviorState.CloseAssault || 
					 element.BehaviorState == BehaviorStateSnapshot.BehaviorState.CrouchIdle ||
					 element.BehaviorState == BehaviorStateSnapshot.BehaviorState.CrouchShooting)
			{
                element.aimPoint = new Vector3(origAimPoint.x, origAimPoint.y * 0.5f, origAimPoint.z);
			}
			else
			{
				element.aimPoint = origAimPoint;
			}
		}
	}

	/// <summary>
	/// True when any weapon has a munition with stock left and an armor priority above zero. The
	/// break leaves only the inner loop; the result stays true.
	/// </summary>
	public bool HasAntiTankMunition
	{
		get
		{
			bool result = false;
			
			foreach (Weapon weapon in weapons)
			{
				foreach (Munition munition in weapon.Munitions)
				{
					if (munition.numAvailable > 0 && munition.armorPriority > 0)
					{
						result = true;
						break;
					}
				}
			}
			
			return result;
		}
	}

	/// <summary>
	/// While this is non-null, SimulationUpdate skips navigation and rolls against the target
	/// vehicle every 3 seconds. It is cleared once that target is dead or burning.
	/// </summary>
	public Element CloseAssaultTarget
	{
		get
		{
			return closeAssaultTargetElement;
		}
		set
		{
			closeAssaultTargetElement = value;
		}
	}

	private enum ColliderStance { Prone, Kneel, Stand };
	
	/// <summary>
	/// Write-only property. It activates the collider for the given stance and deactivates the
	/// other two.
	/// </summary>
	private ColliderStance CurrentColliderStance
    {
		set
		{
			colliderStance = value;
			
			if (colliderStance == ColliderStance.Prone)
            {
				proneCollider.gameObject.SetActive(true);
				kneelingCollider.gameObject.SetActive(false);
				standingCollider.gameObject.SetActive(false);
			}
            else if (colliderStance == ColliderStance.Kneel)
            {
				kneelingCollider.gameObject.SetActive(true);
				proneCollider.gameObject.SetActive(false);
				standingCollider.gameObject.SetActive(false);
			}
            else
            {
				standingCollider.gameObject.SetActive(true);
				proneCollider.gameObject.SetActive(false);
				kneelingCollider.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Pins the soldier to its vehicle slot and applies waypoint rules. A waypoint that names a
	/// destination vehicle clears all waypoints. Any other current waypoint has a null destination,
	/// which differs from the occupied vehicle, so the soldier disembarks.
	/// </summary>
	private void PositionInVehicle()
	{
		xform.position = element.OccupiedSlot.transform.position;
		
		if (element.CurrentWaypoint != null && element.CurrentWaypoint.destinationVehicle != null)
		{
			element.ClearWaypoints();
		}
		else if (element.CurrentWaypoint != null && element.CurrentWaypoint.destinationVehicle != element.OccupiedVehicle)
		{
			element.OccupiedVehicle.Disembark(element);
		}
		
		// Dedicated crew and fixed-facing slots look along the slot's forward direction.
		if (isDedicatedCrew || (element.OccupiedSlot != null && element.OccupiedSlot.isFixedFacing))
		{
			orientableItem.Facing = element.OccupiedSlot.transform.forward;
			xform.LookAt(xform.position + element.OccupiedSlot.transform.forward * 5.0f);
		}

        // Vehicles that require occupants hold all of the soldier's weapon safeties on; the flag
        // lets SimulationUpdate release them after leaving.
        if (element.OccupiedVehicle != null && element.OccupiedVehicle.requiresOccupants)
        {
            // gun must be held down when on turn table
            foreach (Weapon weapon in weapons)
            {
                weapon.IsSafetyOn = true;
            }

            wasHoldingFireInVehicle = true;
        }
	}
	
	/// <summary>
	/// Resolves one close-combat exchange with a 100-damage blow to one side. Survival chance is
	/// 0.5 by default, 0.6 for veterans, 0.75 for elite and 0.4 for green troops, cut to a fifth
	/// when broken. A broken elite soldier, for example, survives on rolls up to 0.15.
	/// </summary>
	private void ConductCloseCombat(Soldier other)
	{
		float survivalChance = 0.5f;
		
		switch(element.quality)
		{
		case TroopQuality.Veteran:
			survivalChance = 0.6f;
			break;
		case TroopQuality.Elite:
			survivalChance = 0.75f;
			break;
		case TroopQuality.Green:
			survivalChance = 0.4f;
			break;			
		}
		if (element.IsBroken)
			survivalChance *= 0.2f;

		float roll = Random.value;
		
		if (roll <= survivalChance)
		{
			other.soldierComponent.AbsorbDamage(100.0f);
		}
		else
		{
			// On a lost roll this soldier takes damage only if the opponent has not fought within
			// the last 2 seconds.
			if (other.previousCloseCombatTime <= (BattleGlobals.Instance.SimulationTimeTotal - 2.0f))
				soldierComponent.AbsorbDamage(100.0f);
		}

		previousCloseCombatTime = BattleGlobals.Instance.SimulationTimeTotal;
	}

    #region ISimulationObject Members

    #region ISimulator Members
    /// <summary>
    /// Tells the simulation to call only the update and late-update steps; the early update methods
    /// below are empty.
    /// </summary>
    public SimulationStep Steps
    {
        get { return SimulationStep.Update | SimulationStep.LateUpdate; }
    }
    #endregion

    public void SimulationEarlyUpdate()
    {
    }

    public void SimulationEarliestUpdate()
    {
    }

    public Element OwningElement
    {
        get
        {
            return element;
        }
    }

    /// <summary>
    /// One simulation step: vehicle seating and safeties, close combat, death, then for the living,
    /// navigation or facing, voice cues, fatigue, traversing, close assault, behavior state,
    /// accuracy and collider stance.
    /// </summary>
    public void SimulationUpdate()
    {
		if (element.OccupiedVehicle != null && element.OccupiedSlot != null)
        {
			PositionInVehicle();
        }
		else if (element.OccupiedVehicle == null && wasHoldingFireInVehicle)
		{
			// see if we're not in a vehicle anymore, ready to fire!
            foreach (Weapon weapon in weapons)
            {
                weapon.IsSafetyOn = false;
            }
			
			wasHoldingFireInVehicle = false;
		}
		
		// Close combat is checked at most every 2 seconds, and not within 2 seconds of the last
		// fight, on frames the element processes.
		if (element.ShouldProcessThisFrame && element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead &&
			element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning &&
			(BattleGlobals.Instance.SimulationTimeTotal - previousCheckCloseCombatTime) > 2.0f &&
			(BattleGlobals.Instance.SimulationTimeTotal - previousCloseCombatTime) > 2.0f)
		{
			previousCheckCloseCombatTime = BattleGlobals.Instance.SimulationTimeTotal;
		
			// Searches the Soldier layer within 2 units and fights the first living soldier of
			// another force. The soldier itself shares its own force index and is skipped.
			foreach (Collider soldierColl in Physics.OverlapSphere(xform.position, 2.0f, (1 << LayerMask.NameToLayer("Soldier"))))
			{
				Soldier soldier = Utility.GetComponentInParents(soldierColl.gameObject, typeof(Soldier)) as Soldier;
				
				if (soldier != null && soldier.Element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead &&
					soldier.Element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning &&
					soldier.Element.forceIndex != this.Element.forceIndex)
				{
					ConductCloseCombat(soldier);
					break;
				}
				
			}

			// Inside a building, the first living enemy occupant is also fought, even if it is
			// farther than 2 units away.
			if (element.OccupiedBuilding != null)
			{
				foreach (Element other in element.OccupiedBuilding.Occupants)
				{
					if (other.forceIndex != element.forceIndex)
					{				
						Soldier soldier = Utility.GetComponentInParents(other.gameObject, typeof(Soldier)) as Soldier;
						
						if (soldier != null && soldier.Element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead &&
							soldier.Element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning)
						{
							ConductCloseCombat(soldier);							
							break;
						}						
					}
				}
			}
		}
		
        // Endurance at or below zero kills the soldier once. Later steps see Dead and skip this
        // block and everything below.
        if (soldierComponent.endurance <= 0.0f && element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead)
        {
            element.BehaviorState = BehaviorStateSnapshot.BehaviorState.Dead;
            BroadcastMessage("HandleDied");
			CurrentColliderStance = ColliderStance.Prone;
        }

        if (element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead && element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning)
        {     
            isTraversing = false;
			
			// A dead or burning close-assault target is dropped, so navigation resumes.
			if (closeAssaultTargetElement != null)
			{
				if (closeAssaultTargetElement.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead ||
					closeAssaultTargetElement.BehaviorState == BehaviorStateSnapshot.BehaviorState.Burning)
				{
					closeAssaultTargetElement = null;
				}
			}
			
			if (element.IsLeader && element.Group != null && element.Group.CurrentFormation == null)
			{
                element.Group.CurrentFormation = new LineAbreastFormation(){ Group = element.Group };
			}
				
            Navigator.NavigationState navigationState = Navigator.NavigationState.Idle;

            // With a close-assault target, navigation is skipped and navigationState stays Idle,
            // which also counts as idle for fatigue.
            if (closeAssaultTargetElement == null)
			{
                navigationState = navigator.Navigate();

                if (navigationState == Navigator.NavigationState.Idle)
                {
                    if (!isDedicatedCrew)
                    {
						
						// When idle, non-crew soldiers turn toward the first of these: an ordered
						// position with positive x, an ordered target object, the current target,
						// the threat, or the group leader's facing.
						Vector3 orderedTargetPos = element.OrderedTargetPos;

						if (orderedTargetPos.x > 0f)
						{
							Vector3 direction = element.OrderedTargetPos - xform.position;
							direction.y = 0f;
							direction = direction.normalized;
							Face(direction);
						}
						else if (element.OrderedTarget != null)
						{
							Face(element.OrderedTarget);
						}
						else if (target != null)
						{
							Face(target);
						}
						else if (threat != null)
						{
							Face(threat.gameObject);
						}
						else if (!element.IsLeader && element.Group != null)
						{
							Face(element.Group.leader.orientableItem.Facing);
						}
						
					}
				}
				else if (element.CurrentWaypoint != null && element.IsLeader &&
						 (BattleGlobals.Instance.SimulationTimeTotal - previousWaypointVoiceTime) > 10.0f &&
						 Random.value <= 0.05f)
				{
					previousWaypointVoiceTime = BattleGlobals.Instance.SimulationTimeTotal;

					VoiceSnapshot voiceSnap = new VoiceSnapshot() { Time = BattleGlobals.Instance.SimulationTimeTotal };
					
					if (moveClips != null && moveClips.Length > 0 &&
						(element.CurrentWaypoint.command == Command.Move || 
							element.CurrentWaypoint.command == Command.Reverse || element.CurrentWaypoint.command == Command.Hunt))
					{
						voiceSnap.Type = VoiceSnapshot.VoiceSnapshotType.Move;
					}
					else if (moveFastClips != null && moveFastClips.Length > 0 && element.CurrentWaypoint.command == Command.MoveFast)
					{
						voiceSnap.Type = VoiceSnapshot.VoiceSnapshotType.MoveFast;
					}
					
					AddVoiceSnapshot(voiceSnap);
					
				}
				
			}

			// A suppressed leader or ungrouped soldier may queue a suppression cue once per 14
			// seconds with a 50% chance. Its time is pushed 0..5 seconds ahead.
			if (suppressionClips != null && suppressionClips.Length > 0 && element.Suppression > 0.1f)
            {
				if (element.Group == null || element.IsLeader)
				{
					if ((BattleGlobals.Instance.SimulationTimeTotal - previousSuppressionVoiceTime) > 14.0f)
					{
						previousSuppressionVoiceTime = BattleGlobals.Instance.SimulationTimeTotal;
						
						if (Random.value <= 0.5f)
						{
							AddVoiceSnapshot(new VoiceSnapshot() { Time = BattleGlobals.Instance.SimulationTimeTotal + (Random.value * 5.0f), 
								Type = VoiceSnapshot.VoiceSnapshotType.Suppression
							});
						}
					}
				}
            }
           
            bool isFastMoving = false;
			// Followers take fast movement from their leader's waypoint, so the whole group tires
			// together.
			Element leadElement = (element.Group == null || element.IsLeader) ? element : element.Group.leader.element;
			isFastMoving = closeAssaultTargetElement == null && 
				element.OccupiedVehicle == null && 
				leadElement.CurrentWaypoint != null && 
				leadElement.CurrentWaypoint.command == Command.MoveFast;
			
            // Fatigue rises at 1/180 per second while fast moving, so 90 seconds adds 0.5. It
            // recovers at 1/360 per second while moving normally and 1/300 per second while idle.
            if (navigationState != Navigator.NavigationState.Idle && isFastMoving)
            {
                fatigue += 0.005555556f /* 1/180 */ * BattleGlobals.Instance.SimulationFrameTime;
            }
            else if (navigationState != Navigator.NavigationState.Idle)
            {
                fatigue -= 0.002777778f /* 1/360 */ * BattleGlobals.Instance.SimulationFrameTime;
            }
            else
            {
                fatigue -= 0.003333333f /* 1/300 */* BattleGlobals.Instance.SimulationFrameTime;
            }

            fatigue = Mathf.Clamp(fatigue, 0.0f, 1.0f);

            if (isDeployable && navigationState != Navigator.NavigationState.Idle)
            {
                isTraversing = true;
            }
			
            if (element.OccupiedVehicle == null && element.CurrentWaypoint != null && element.CurrentWaypoint.command == Command.MoveFast)
            {
                isTraversing = true;
            }

            // A target more than 35 degrees off the current facing also marks weapons as
            // traversing.
            if (target != null)
            {
				Vector3 direction = target.transform.position - xform.position;
				direction.y = 0f;
				direction = direction.normalized;
				
				float angleToTarget = CalcAngleTo(direction);
				
				if (Mathf.Abs(angleToTarget) > 35f)
				{
					isTraversing = true;
				}
			}
			
			if (closeAssaultTargetElement != null)
			{
				if ((BattleGlobals.Instance.SimulationTimeTotal - previousCloseAssaultTime) >= 3.0f)
				{
					previousCloseAssaultTime = BattleGlobals.Instance.SimulationTimeTotal;
					Vehicle vehicle = closeAssaultTargetElement.GetComponent<Vehicle>();
					
					// Each roll below the vehicle's close-assault death chance sets the target
					// vehicle burning.
					if (UnityEngine.Random.value <= vehicle.closeAssaultDeathChance)
					{
						closeAssaultTargetElement.BehaviorState = BehaviorStateSnapshot.BehaviorState.Burning;
					}
				}
			}
			

            DetermineBehaviorState();

            if (element.ShouldProcessThisFrame)
            {
                // Moving soldiers aim at 0.25, stationary ones at 1.0, and prone or in-building
                // ones at 1.1, minus fatigue times 0.2. Prone with fatigue 0.5 gives 1.0.
                // currentSpeed is whatever the navigator wrote through CurrentSpeed.
                float accuracyFactor = (currentSpeed > 0.01f) ? 0.25f : 1.0f;

                if (element.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneIdle || 
                        element.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneShooting ||
                        element.OccupiedBuilding != null)
                    accuracyFactor = 1.1f;

                accuracyFactor -= fatigue * 0.2f;

                for (int i = 0; i < weapons.Length; ++i)
                {
                    Weapon weapon = weapons[i];
                    weapon.SetIsTraversing(isTraversing);
                    weapon.SetAccuracy(accuracyFactor);
                }

                // The collider changes only when the state differs from the last recorded one,
                // which is updated here.
                if (element.BehaviorState != previousBehaviorState)
                {
                    if (element.BehaviorState == BehaviorStateSnapshot.BehaviorState.CrouchIdle ||
                        element.BehaviorState == BehaviorStateSnapshot.BehaviorState.CrouchShooting ||
                        element.BehaviorState == BehaviorStateSnapshot.BehaviorState.GunCrewIdle ||
                        element.BehaviorState == BehaviorStateSnapshot.BehaviorState.GunCrewLoading ||
                        element.BehaviorState == BehaviorStateSnapshot.BehaviorState.GunCrewShooting ||
                        element.BehaviorState == BehaviorStateSnapshot.BehaviorState.PassengerIdle ||
                        element.BehaviorState == BehaviorStateSnapshot.BehaviorState.Spotting)
                    {
                        CurrentColliderStance = ColliderStance.Kneel;
                    }
                    else if (element.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneIdle ||
                        element.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneShooting ||
						element.BehaviorState == BehaviorStateSnapshot.BehaviorState.PronePanic ||
						element.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead)
                    {
                        CurrentColliderStance = ColliderStance.Prone;
                    }
                    else
                    {
                        CurrentColliderStance = ColliderStance.Stand;
                    }

                    previousBehaviorState = element.BehaviorState;
                }
            }
        }
    }
	
	/// <summary>
	/// Disabling the component stops Unity from calling Update.
	/// </summary>
	public void SetStageMode()
	{
		enabled = false;
	}
	
	/// <summary>
	/// Receiver for the SetLoopingAnimationsOffset message broadcast during initialization.
	/// </summary>
	public void SetLoopingAnimationsOffset(float offset)
	{
		loopingAnimationsOffset = offset;
	}
	
	/// <summary>
	/// Starts a clip on every biped animation when the logical name changes. StandIdleLooking and
	/// Die are replaced by this soldier's variants. Shooting clips and WalkSlow start at once;
	/// others cross-fade over 0.3 seconds, and looping ones are shifted by the soldier's offset.
	/// </summary>
	private void SetBipedAnimation(string name)
	{
		if (name != currentAnimationName)
		{
			if (impostorBillboardRenderer != null)
			{
				// Names containing Prone or Die use the prone impostor material; all others use
				// the generic one.
				if (name.Contains("Prone") || name.Contains("Die"))
				{
					impostorBillboardRenderer.material = proneImpostorMaterial;
				}
				else
				{
					impostorBillboardRenderer.material = genericImpostorMaterial;
				}
			}
			
			string nameToUse = name;
			
			if (name == "StandIdleLooking")
			{
				nameToUse = standIdleNameToUse;	
			}
			else if (name == "Die")
			{
				nameToUse = deathNameToUse;
			}
			
			foreach (Animation bipedAnimation in bipedAnimations)
			{
				if (currentAnimationName != name || (bipedAnimation[nameToUse].wrapMode == WrapMode.Loop && !bipedAnimation.isPlaying))
				{																
					if (name.Contains("Shoot") || name == "WalkSlow")
					{
						bipedAnimation.Play(nameToUse);
					}
					else
					{						
						bipedAnimation.CrossFade(nameToUse, 0.3f);
						
						if (bipedAnimation[nameToUse].wrapMode == WrapMode.Loop)
						{
							bipedAnimation[nameToUse].time += loopingAnimationsOffset;
						}
					}
				}
			}

			// The logical name is stored, not the substituted one, so a later call with the same
			// name is skipped.
			currentAnimationName = name;
		}
		
	}
	
	/// <summary>
	/// Signed ground-plane angle in degrees from the current facing to the desired one, within
	/// -180..180, with the sign of DeltaAngle reversed.
	/// </summary>
	private float CalcAngleTo(Vector3 desiredFacing)
	{
		return -Mathf.DeltaAngle(OrientableItem.GetAbsoluteGroundAngleDegrees(orientableItem.Facing), OrientableItem.GetAbsoluteGroundAngleDegrees(desiredFacing));
	}
	
	/// <summary>
	/// Turns toward a direction in proportion to the remaining angle. Differences up to 1 degree
	/// are ignored, and a 90-degree gap with a 0.1 frame time turns 9 degrees this step. Gaps over
	/// 25 degrees mark weapons as traversing.
	/// </summary>
	private void Face(Vector3 direction)
	{
		float angleToFace = CalcAngleTo(direction);	
		
		if (Mathf.Abs(angleToFace) > 1.0f)
		{			
			float maxTurn = angleToFace;
			
			if (Mathf.Abs(maxTurn) > 2.0f)
			{
				element.BehaviorState = BehaviorStateSnapshot.BehaviorState.Moving;
			         
			}
			
            Quaternion rotation = Quaternion.AngleAxis(maxTurn * BattleGlobals.Instance.SimulationFrameTime, Vector3.up);
            orientableItem.Facing = rotation * orientableItem.Facing;
			xform.LookAt(xform.position + orientableItem.Facing * 7.0f, Vector3.up);
		}
		
		if (Mathf.Abs(angleToFace) > 25f)
		{
			isTraversing = true;
		}
	}
	
	/// <summary>
	/// Faces a game object by its horizontal direction from the soldier.
	/// </summary>
	private void Face(GameObject target)
	{
		Vector3 direction = target.transform.position - xform.position;
		direction.y = 0f;
		direction = direction.normalized;
		Face(direction);
	}
	
	/// <summary>
	/// Re-grounds the soldier and resets the motion baseline, so the jump is not read as running in
	/// the next DetermineBehaviorState.
	/// </summary>
	public void HandleManuallyRepositioned()
	{
		xform.position = new Vector3(xform.position.x, BattleGlobals.Instance.Heightfield.GetElevation(xform.position.x, xform.position.z) - originHeight, xform.position.z);		
		previousPos = xform.position;
	}
	
	public void ClearThreat()
	{
		threat = null;
	}
	
	/// <summary>
	/// Only a change of threat can trigger a spot cue. The soldier must be a leader with spot clips
	/// and suppression under 0.1, and 60 seconds must have passed. The stored time is set up to 3
	/// seconds in the future, which lengthens the next gap.
	/// </summary>
	public void SetThreat(Element newThreat)
	{
		if (threat != newThreat)
		{
			threat = newThreat;

			if (spotClips != null && spotClips.Length > 0 && element.IsLeader &&
				(BattleGlobals.Instance.SimulationTimeTotal - previousSpotVoiceTime) > 60.0f &&
				element.Suppression < 0.1f)
			{
				previousSpotVoiceTime = BattleGlobals.Instance.SimulationTimeTotal + (Random.value * 3.0f);
				AddVoiceSnapshot(new VoiceSnapshot() { Time = BattleGlobals.Instance.SimulationTimeTotal, 
					Type = VoiceSnapshot.VoiceSnapshotType.Spot
				});
			}
		}
	}

    /// <summary>
    /// Clears queued voice cues and tracker data before a new simulation; dedicated crew start with
    /// their safeties on.
    /// </summary>
    public void HandleSimulationStarting()
    {        
        voiceSnapshots.Clear();
        tracker.Clear();

        if (isDedicatedCrew)
        {
            foreach (Weapon weapon in weapons)
            {
                weapon.IsSafetyOn = true;
            }
        }
    }

    public void HandleOrdersPhaseComplete()
    {
        // clear them out once because they were sent to all clients before being sent back to the host
        voiceSnapshots.Clear();
    }

    /// <summary>
    /// Repositions a vehicle occupant before recording, so the snapshot matches the slot position.
    /// </summary>
    public void SimulationLateUpdate()
    {
		if (element.OccupiedVehicle != null && element.OccupiedSlot != null)
        {
			PositionInVehicle();
        }
		
		tracker.RecordSimulationSnapshot();
	}
    #endregion
	
	/// <summary>
	/// Clears the stored target and each weapon's target.
	/// </summary>
	public void ClearTarget()
	{
		SetTarget(null);

        foreach (Weapon weapon in weapons)
        {
            weapon.ClearTarget();
        }
	}
	
	/// <summary>
	/// Stores the target and hands it to every weapon; a null target is stored and handed on the
	/// same way.
	/// </summary>
	public void SetTarget(GameObject target)
	{
		this.target = target;

        foreach (Weapon weapon in weapons)
        {
            weapon.SetTarget(target);
        }
	}

    public Element Element
    {
        get
        {
            return element;
        }
    }

    /// <summary>
    /// Above 0.5 fatigue the cap drops to 65%: a maxSpeed of 1.5 gives 0.975.
    /// </summary>
    public float MaxPossibleSpeed
    {
        get
        {
            return (fatigue > 0.5f) ? (maxSpeed * 0.65f) : maxSpeed;
        }
    }

    /// <summary>
    /// With no waypoint the limit is half of maxSpeed, 0.75 for 1.5. With a waypoint it is
    /// MaxPossibleSpeed, capped at maxSpeed for MoveFast or at a third of it otherwise, 0.4995 for
    /// 1.5.
    /// </summary>
    public float MaxNavigationSpeed
    {
        get
        {
            float maxNavigationSpeed = maxSpeed * 0.5f;

            if (element.CurrentWaypoint != null)
            {
                float waypointMaxSpeed = (element.CurrentWaypoint.command == Command.MoveFast) ? maxSpeed : maxSpeed * 0.333f;
                maxNavigationSpeed = MaxPossibleSpeed;

                if (maxNavigationSpeed > waypointMaxSpeed)
                    maxNavigationSpeed = waypointMaxSpeed;
            }

            return maxNavigationSpeed;
        }
    }

    public float CurrentSpeed
    {
        get { return currentSpeed; }
        set { currentSpeed = value; }
    }

    public float AccelerationRate
    {
        get { return 100.0f; }
    }

    public float TurnRate
    {
        get { return 720; }
    }

    /// <summary>
    /// Applies a navigator turn to the logical facing and realigns the transform.
    /// </summary>
    public void Turn(Quaternion turn)
    {
        orientableItem.Facing = turn * orientableItem.Facing;
        xform.LookAt(xform.position + orientableItem.Facing * 7.0f, Vector3.up);
    }

    public bool NeedsCarefulAreaHandling
    {
        get { return false; }
    }

    public Vector3 Facing
    {
        get { return orientableItem.Facing; }
    }

    public bool HasLOF
    {
        get
        {
            return spotter.HasLOF;
        }
    }

    /// <summary>
    /// Orders soldiers by ascending simulation object id.
    /// </summary>
    public class SoldierComparer : IComparer<Soldier>
    {

        #region IComparer<Soldier> Members

        public int Compare(Soldier x, Soldier y)
        {
            if (x.element.SimulationObjectId < y.element.SimulationObjectId)
                return -1;
            else if (x.element.SimulationObjectId > y.element.SimulationObjectId)
                return 1;

            return 0;
        }

        #endregion
    }


    /// <summary>
    /// Records tracker snapshots, hands the voice cues to BattleGlobals with the element, and
    /// resets the voice timers so the next simulation can cue at once.
    /// </summary>
    public void HandleSimulationEnded()
    {					
		tracker.RecordSnapshots();
		
		BattleGlobals.Instance.RecordSnapshots(element, voiceSnapshots);

		previousSuppressionVoiceTime = previousWaypointVoiceTime = previousSpotVoiceTime = float.MinValue;
    }
	
	/// <summary>
	/// Queues a cue locally and, when dead-reckoning data is sent, also sends its type over the
	/// network in the reused message.
	/// </summary>
	public void AddVoiceSnapshot(VoiceSnapshot snap)
	{
		voiceSnapshots.Add(snap);

        if (Globals.Instance.ShouldSendDeadReckon)
        {
            if (voiceMessage == null)
            {
                voiceMessage = new VoiceMessage();
                voiceMessage.SimulationObjectId = element.SimulationObjectId;
            }

            voiceMessage.VoiceSnapshotType = snap.Type;
            NetworkManager.Instance.Network.SendMessage(voiceMessage);
        }
	}
	
	/// <summary>
	/// Appends received cues without sending anything over the network.
	/// </summary>
	public void AddVoiceSnapshots(IEnumerable<VoiceSnapshot> snaps)
	{
		voiceSnapshots.AddRange(snaps);
	}

}
