using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The body of a vehicle or gun element: its crew and passengers in their slots, its turret, its
/// engine and propulsion parts, and its movement over the terrain.
/// </summary>
[RequireComponent(typeof(Navigator))]
public class Vehicle : MonoBehaviour, ISimulationObject, INavigableObject, ISimulator
{
	/// <summary>
	/// The vehicle works only with crew aboard.
	/// </summary>
	public bool requiresOccupants;
	public bool occupantsCanShoot;
	/// <summary>
	/// The chance, per roll of a close assault, that the vehicle is set burning.
	/// </summary>
	public float closeAssaultDeathChance;
	/// <summary>
	/// Metres per second, metres per second squared, and degrees per second for hull and turret.
	/// </summary>
	public float maxSpeed = 8f;
	public float accelerationRate = 2f;
	public float turnRate = 40f;
	public float turretTurnRate = 30f;
	/// <summary>
	/// Turned to the turret angle, if the vehicle has one.
	/// </summary>
	public Transform turret;
	public Transform xform;

	private Element element;
	private OrientableItem orientableItem;
	private Navigator navigator;
	private Spotter spotter;
	private VisibilityManager visibilityManager;
	private SimulationTracker tracker;
	private Weapon[] weapons;
	private List<Element> occupants = new List<Element>();
	private OccupationSlot[] slots;
	private float turretAngle;
	private float previousShootTime = -1000f;
	private float currentSpeed;
	private Vector3 faceDirection;
	private GameObject target;
	private Vector3 playbackPos, playbackFacing;

	void Awake()
	{
		xform = transform;
		element = GetComponent<Element>();
		element.SimulationObject = this;
		orientableItem = GetComponent<OrientableItem>();
		navigator = GetComponent<Navigator>();
		turretAngle = OrientableItem.GetAbsoluteGroundAngleDegrees(orientableItem.Facing);
	}

	void OnEnable()
	{
		if (BattleGlobals.Instance != null)
			BattleGlobals.Instance.RegisterSimulationObject(element);
	}

	void Start()
	{
		if (BattleGlobals.Instance != null)
			BattleGlobals.Instance.RegisterSimulationObject(element);
		InitializeRegisteredSimulationObject();
	}

	/// <summary>
	/// Runs once, when the battle first registers the vehicle or at its Start.
	/// </summary>
	public void InitializeRegisteredSimulationObject()
	{
		if (tracker != null)
		{
			return;
		}
		navigator.NavObject = this;
		spotter = GetComponent<Spotter>();
		if (spotter != null)
		{
			spotter.OnTargetPicked += picked => target = picked;
		}
		visibilityManager = GetComponent<VisibilityManager>();
		slots = GetComponentsInChildren<OccupationSlot>();
		System.Array.Sort(slots, (a, b) => a.priority.CompareTo(b.priority));
		weapons = GetComponentsInChildren<Weapon>();
		int weaponId = 1;
		foreach (Weapon weapon in weapons)
			weapon.WeaponId = weaponId++;
		tracker = new SimulationTracker(orientableItem, element);
		element.Tracker = tracker;
		OrientOnTerrain();
	}

	public Element Element
	{
		get { return element; }
	}

	public Element OwningElement
	{
		get { return element; }
	}

	public SimulationTracker Tracker
	{
		get { return tracker; }
	}

	#region Occupants

	public IEnumerable<Element> Occupants
	{
		get { return occupants; }
	}

	public int NumOccupants
	{
		get { return occupants.Count; }
	}

	public int NumLivingOccupants
	{
		get
		{
			return occupants.FindAll(occupant => !occupant.IsDown).Count;
		}
	}

	public bool HasOccupants
	{
		get { return occupants.Count > 0; }
	}

	public bool HasVacancy
	{
		get { return FreeSlot != null; }
	}

	private OccupationSlot FreeSlot
	{
		get
		{
			foreach (OccupationSlot slot in Slots)
			{
				if (slot.numOccupying == 0)
					return slot;
			}
			return null;
		}
	}

	private OccupationSlot[] Slots
	{
		get { return slots != null ? slots : GetComponentsInChildren<OccupationSlot>(); }
	}

	/// <summary>
	/// Infantry of the same force may board while a slot is free and the vehicle is intact.
	/// </summary>
	public bool CanEmbark(Element occupant)
	{
		return occupant != element && occupant.classification == Element.Classification.Infantry && occupant.Force == element.Force &&
			occupant.OccupiedVehicle == null && !element.IsDown && HasVacancy;
	}

	/// <summary>
	/// Puts the occupant in the free slot of highest priority.
	/// </summary>
	public bool Embark(Element occupant)
	{
		if (!CanEmbark(occupant))
		{
			return false;
		}
		occupant.UnoccupyBuilding();
		OccupationSlot slot = FreeSlot;
		slot.numOccupying++;
		occupant.OccupiedSlot = slot;
		occupant.OccupiedVehicle = this;
		occupants.Add(occupant);
		return true;
	}

	/// <summary>
	/// Sets the occupant down on the ground beside the vehicle.
	/// </summary>
	public void Disembark(Element occupant)
	{
		if (!occupants.Remove(occupant))
		{
			return;
		}
		occupant.OccupiedSlot.numOccupying--;
		occupant.OccupiedSlot = null;
		occupant.OccupiedVehicle = null;
		Vector3 side = new Vector3(orientableItem.Facing.z, 0f, -orientableItem.Facing.x);
		Vector3 pos = xform.position + side * 4f - orientableItem.Facing * (2f * occupants.Count);
		pos.y = BattleGlobals.Instance.Heightfield.GetElevationIncludingBridges(pos.x, pos.z);
		occupant.xform.position = pos;
		occupant.gameObject.BroadcastMessage("HandleManuallyRepositioned", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Settles the vehicle on the ground with its occupants in their slots.
	/// </summary>
	public void InitializeScenario()
	{
		OrientOnTerrain();
		foreach (Element occupant in occupants)
		{
			occupant.xform.position = occupant.OccupiedSlot.xform.position;
			occupant.xform.eulerAngles = occupant.OccupiedSlot.xform.eulerAngles;
		}
	}

	#endregion

	#region Turret, parts and terrain

	/// <summary>
	/// The turret's total yaw in degrees.
	/// </summary>
	public float TurretAngle
	{
		get { return turretAngle; }
		set
		{
			turretAngle = value;
			if (turret != null)
			{
				turret.eulerAngles = new Vector3(0f, 90f - value, 0f);
			}
		}
	}

	public float PreviousShootTime
	{
		get { return previousShootTime; }
	}

	public void HandleShooting()
	{
		previousShootTime = BattleGlobals.Instance.SimulationTimeTotal;
	}

	public ElementComponent Engine
	{
		get { return GetPart("Engine"); }
	}

	/// <summary>
	/// Null for a vehicle that cannot move.
	/// </summary>
	public ElementComponent Propulsion
	{
		get { return GetPart("Propulsion"); }
	}

	private ElementComponent GetPart(string componentName)
	{
		foreach (ElementComponent component in GetComponentsInChildren<ElementComponent>())
		{
			if (component.componentName == componentName)
				return component;
		}
		return null;
	}

	/// <summary>
	/// Puts the vehicle on the ground and tilts it to the slope.
	/// </summary>
	public void OrientOnTerrain()
	{
		Heightfield heightfield = BattleGlobals.Instance.Heightfield;
		Vector3 pos = xform.position, facing = orientableItem.Facing, side = new Vector3(facing.z, 0f, -facing.x);
		pos.y = heightfield.GetElevationIncludingBridges(pos.x, pos.z);
		xform.position = pos;
		// The slope along and across the hull, measured 2 m either side.
		Vector3 ahead = facing * 2f, right = side * 2f;
		ahead.y = (heightfield.GetElevation(pos.x + ahead.x, pos.z + ahead.z) - heightfield.GetElevation(pos.x - ahead.x, pos.z - ahead.z)) * 0.5f;
		right.y = (heightfield.GetElevation(pos.x + right.x, pos.z + right.z) - heightfield.GetElevation(pos.x - right.x, pos.z - right.z)) * 0.5f;
		Vector3 up = new Vector3(ahead.y * right.z - ahead.z * right.y, ahead.z * right.x - ahead.x * right.z, ahead.x * right.y - ahead.y * right.x);
		if (up.y < 0f)
		{
			up = -up;
		}
		xform.LookAt(pos + ahead, up);
		TurretAngle = turretAngle;
	}

	#endregion

	#region ISimulationObject and INavigableObject

	/// <summary>
	/// The facing the vehicle turns to while it has nowhere to go; the current facing when none
	/// is asked for.
	/// </summary>
	public Vector3 FaceDirection
	{
		get { return faceDirection != Vector3.zero ? faceDirection : orientableItem.Facing; }
		set { faceDirection = new Vector3(value.x, 0f, value.z).normalized; }
	}

	public Vector3 Facing
	{
		get { return orientableItem.Facing; }
	}

	/// <summary>
	/// Nothing moves a wrecked vehicle, one without a working engine and running gear, or one
	/// whose crew is gone.
	/// </summary>
	public float MaxPossibleSpeed
	{
		get
		{
			ElementComponent engine = Engine, propulsion = Propulsion;
			bool canMove = !element.IsDown && engine != null && engine.endurance > 0f && propulsion != null && propulsion.endurance > 0f &&
				(!requiresOccupants || NumLivingOccupants > 0);
			return canMove ? maxSpeed : 0f;
		}
	}

	/// <summary>
	/// Full speed for MoveFast, most of it for Move and Hunt, a third backwards.
	/// </summary>
	public float MaxNavigationSpeed
	{
		get
		{
			Waypoint waypoint = element.CurrentWaypoint;
			float fraction = waypoint == null || waypoint.command == Command.MoveFast ? 1f : waypoint.command == Command.Reverse ? 0.33f : 0.6f;
			return MaxPossibleSpeed * fraction;
		}
	}

	public float CurrentSpeed
	{
		get { return currentSpeed; }
		set { currentSpeed = value; }
	}

	public float AccelerationRate
	{
		get { return accelerationRate; }
	}

	public float TurnRate
	{
		get { return turnRate; }
	}

	public bool NeedsCarefulAreaHandling
	{
		get { return true; }
	}

	public bool HasLOF
	{
		get { return spotter != null && spotter.HasLOF; }
	}

	public void Turn(Quaternion turn)
	{
		orientableItem.Facing = turn * orientableItem.Facing;
		OrientOnTerrain();
	}

	public void SetTarget(GameObject target)
	{
		this.target = target;
		foreach (Weapon weapon in weapons)
		{
			weapon.SetTarget(target);
		}
	}

	public void ClearTarget()
	{
		SetTarget(null);
	}

	public void HandlePlaced()
	{
		OrientOnTerrain();
	}

	public void HandleManuallyRepositioned()
	{
		OrientOnTerrain();
	}

	#endregion

	#region ISimulator

	public SimulationStep Steps
	{
		get { return SimulationStep.Update | SimulationStep.LateUpdate; }
	}

	public void SimulationEarliestUpdate()
	{
	}

	public void SimulationEarlyUpdate()
	{
	}

	/// <summary>
	/// Drives toward the waypoint, or turns to the facing asked for; the turret follows the
	/// target, else the hull.
	/// </summary>
	public void SimulationUpdate()
	{
		if (element.IsDown)
		{
			currentSpeed = 0f;
			return;
		}
		float dt = BattleGlobals.Instance.SimulationFrameTime;
		if (navigator.Navigate() == Navigator.NavigationState.Idle && faceDirection != Vector3.zero)
		{
			float turnNeeded = Mathf.DeltaAngle(OrientableItem.GetAbsoluteGroundAngleDegrees(orientableItem.Facing), OrientableItem.GetAbsoluteGroundAngleDegrees(faceDirection));
			Turn(Quaternion.AngleAxis(-Mathf.Clamp(turnNeeded, -turnRate * dt, turnRate * dt), Vector3.up));
			if (Mathf.Abs(turnNeeded) <= turnRate * dt)
			{
				faceDirection = Vector3.zero;
			}
		}
		Vector3 aim = orientableItem.Facing;
		if (target != null)
		{
			aim = target.transform.position - xform.position;
		}
		float turretTurn = Mathf.DeltaAngle(turretAngle, OrientableItem.GetAbsoluteGroundAngleDegrees(aim));
		TurretAngle = turretAngle + Mathf.Clamp(turretTurn, -turretTurnRate * dt, turretTurnRate * dt);
	}

	public void SimulationLateUpdate()
	{
		tracker.RecordSimulationSnapshot();
	}

	#endregion

	#region Recording and playback

	public void HandleSimulationStarting()
	{
		tracker.Clear();
	}

	public void HandleSimulationEnded()
	{
		tracker.RecordSnapshots();
	}

	/// <summary>
	/// Out of simulation, the vehicle shows what its tracker recorded.
	/// </summary>
	void Update()
	{
		BattleGlobals battle = BattleGlobals.Instance;
		if (tracker == null || battle == null)
		{
			return;
		}
		bool isOwn = element.playerId == battle.LocalPlayer.Id;
		bool isVisible = isOwn || element.IsKnownToPlayer(battle.LocalPlayer);
		if (battle.CurrentPhase != BattleGlobals.Phase.Calculation && battle.CurrentPhase != BattleGlobals.Phase.Realtime)
		{
			tracker.PlaybackTime = battle.PlaybackTimeTotal;
			isVisible = isOwn;
			if (tracker.HasData)
			{
				tracker.GetPositionSnapshot(out playbackPos.x, out playbackPos.y, out playbackPos.z, out playbackFacing.x, out playbackFacing.y, out playbackFacing.z);
				xform.position = playbackPos;
				orientableItem.Facing = playbackFacing;
				OrientOnTerrain();
				TurretAngle = tracker.GetTurretAngle();
				BehaviorStateSnapshot snap = tracker.GetStateSnapshot();
				if (snap != null)
				{
					element.BehaviorState = snap.state;
				}
				isVisible = isOwn || tracker.IsKnown();
			}
		}
		if (visibilityManager != null && battle.CurrentPhase != BattleGlobals.Phase.Calculation)
		{
			visibilityManager.IsVisible = battle.IsGameOver || (isVisible && !element.IsPendingReinforcement);
		}
	}

	#endregion
}
