using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The record of one unit on the battlefield (a squad, a gun, a vehicle): who owns it and what it
/// is, its morale, the orders and waypoints it follows, the building or vehicle it occupies, its
/// munitions and parts, and what the players know of it.
/// </summary>
public class Element : MonoBehaviour, ISimulator
{
	public enum Classification
	{
		Infantry,
		Gun,
		/// <summary>
		/// An armoured vehicle.
		/// </summary>
		Vehicle,
		SoftVehicle
	}

	/// <summary>
	/// Suppression levels from which the unit shows as alert, alarmed and panicked; ascending.
	/// </summary>
	public static float SuppressionAlertThreshold = 0.25f;
	public static float SuppressionAlarmedThreshold = 0.5f;
	public static float SuppressionPanicThreshold = 0.75f;

	public int playerId;
	public int forceIndex;
	public Classification classification;
	public Weapon.TargetType targetType;
	public TroopQuality quality;
	/// <summary>
	/// The localization key of the unit's type, shown in the info panel.
	/// </summary>
	public string elementTypeName;
	public string portraitName;
	public float casualtyScoreValue;
	public bool isConspicuousShooter;
	/// <summary>
	/// The point others aim at, in the unit's local space.
	/// </summary>
	public Vector3 aimPoint;
	public Transform xform;
	/// <summary>
	/// Given by BattleGlobals when the element registers; also read as SimulationObjectId.
	/// </summary>
	public int simulationObjectId;
	/// <summary>
	/// Suppression lost per second of simulation time.
	/// </summary>
	public float suppressionRecoveryRate = 0.05f;
	/// <summary>
	/// The unit's icon on the battle GUI: a tap selects the unit (or picks it as the point of a
	/// pending order), a double tap opens its orders.
	/// </summary>
	public UIButtonAdapter icon;

	private Group group;
	private BillboardAnimationManager billboardAnimationManager;
	private BehaviorStateSnapshot.BehaviorState behaviorState;
	private List<Waypoint> waypoints = new List<Waypoint>();
	private int currentWaypointIndex;
	private List<Munition> externalMunitions = new List<Munition>();
	private bool isVisible = true;
	private Announcement announcement;

	void Awake()
	{
		xform = transform;
		foreach (ElementComponent component in GetComponentsInChildren<ElementComponent>())
		{
			component.Element = this;
		}
		group = transform.parent == null ? null : transform.parent.GetComponent<Group>();
		billboardAnimationManager = GetComponentInChildren<BillboardAnimationManager>();
	}

	void Start()
	{
		// The setup drag picks the unit by its selection collider and its icon.
		SetupPositioner positioner = GetComponent<SetupPositioner>();
		SelectableItem selectableItem = GetComponent<SelectableItem>();
		if (positioner != null && selectableItem != null && selectableItem.selectionCollider != null)
		{
			positioner.SelectionCollider = selectableItem.selectionCollider;
		}
		if (icon != null)
		{
			icon.OwnerElement = this;
			icon.OnButtonTapped += HandleIconTapped;
			icon.OnButtonDoubleTapped += HandleIconDoubleTapped;
			if (positioner != null)
			{
				positioner.SelectionIcon = icon.GetComponent<UISprite>();
			}
		}
	}

	/// <summary>
	/// The icon shows where the icon arranger left it, over the unit as last seen.
	/// </summary>
	void Update()
	{
		if (icon != null)
		{
			Vector3 iconPos = BattleGlobals.Instance.BattleGUI.nguiCamera.ViewportToWorldPoint(IconViewportPos);
			iconPos.z = 0f;
			icon.transform.position = iconPos;
			if (icon.gameObject.activeSelf != IsIconVisible)
			{
				icon.gameObject.SetActive(IsIconVisible);
			}
		}
		Camera camera = Camera.main;
		if (camera != null)
		{
			IconViewportPos = camera.WorldToViewportPoint(xform.TransformPoint(aimPoint) + Vector3.up * 3f);
		}
	}

	private void HandleIconTapped()
	{
		CameraController cameraController = BattleGlobals.Instance.CameraController;
		if (cameraController.IsPrompting)
		{
			cameraController.HandlePromptPointPicked(xform.position);
		}
		else if (playerId == BattleGlobals.Instance.LocalPlayer.Id)
		{
			BattleGlobals.Instance.SelectionManager.ToggleSelectSingle(GetComponent<SelectableItem>());
		}
	}

	#region Identity

	public int SimulationObjectId
	{
		get { return simulationObjectId; }
	}

	public Force Force
	{
		get { return ForceManager.Instance.GetForce(forceIndex); }
	}

	/// <summary>
	/// Range in metres at which a hiding unit opens fire.
	/// </summary>
	public float AmbushRange { get; set; }

	public SimulationTracker Tracker { get; set; }

	public ISimulationObject SimulationObject { get; set; }

	#endregion

	#region State and morale

	public BehaviorStateSnapshot.BehaviorState BehaviorState
	{
		get { return behaviorState; }
		set
		{
			behaviorState = value;
			if (billboardAnimationManager != null)
			{
				billboardAnimationManager.SetBehaviorState(value);
			}
		}
	}

	/// <summary>
	/// From 0 to 1.
	/// </summary>
	public float Suppression { get; set; }

	public bool IsBroken { get; set; }
	public bool CanBreak { get; set; } = true;
	public bool IgnoreSuppression { get; set; }
	public bool IsDedicatedCrew { get; set; }
	public bool IsHiding { get; set; }
	public bool IsInvincible { get; set; }
	public bool IsPendingReinforcement { get; set; }

	/// <summary>
	/// Simulation time of the unit's last movement and of its last shot.
	/// </summary>
	public float PreviousMoveTime { get; set; } = -1000f;
	public float PreviousShootTime { get; set; } = -1000f;

	public Vector3 Velocity { get; set; }

	/// <summary>
	/// Fire adds suppression; from the panic threshold on, a unit that can break does.
	/// </summary>
	public void Suppress(float amount)
	{
		if (!IgnoreSuppression && !IsDown)
		{
			Suppression = Mathf.Clamp(Suppression + amount, 0f, 1f);
			if (CanBreak && Suppression >= SuppressionPanicThreshold)
			{
				IsBroken = true;
			}
		}
	}

	/// <summary>
	/// Dead or burning.
	/// </summary>
	public bool IsDown
	{
		get { return behaviorState == BehaviorStateSnapshot.BehaviorState.Dead || behaviorState == BehaviorStateSnapshot.BehaviorState.Burning; }
	}

	public void HandleShooting()
	{
		PreviousShootTime = BattleGlobals.Instance.SimulationTimeTotal;
	}

	/// <summary>
	/// Sent when a part of the unit catches fire.
	/// </summary>
	public void Burn()
	{
		if (!IsInvincible)
		{
			BehaviorState = BehaviorStateSnapshot.BehaviorState.Burning;
		}
	}

	/// <summary>
	/// Whether the unit does its costly work (spotting, behaviour) in this simulation frame.
	/// </summary>
	public bool ShouldProcessThisFrame
	{
		get { return true; }
	}

	public bool CanMove
	{
		get { return !IsDown && !IsBroken && MaxMovementSpeed > 0f; }
	}

	/// <summary>
	/// In metres per second.
	/// </summary>
	public float MaxMovementSpeed
	{
		get { return SimulationObject == null ? 0f : SimulationObject.MaxPossibleSpeed; }
	}

	#endregion

	#region Group

	public Group Group
	{
		get { return group; }
	}

	public bool IsLeader
	{
		get { return group != null && group.leader != null && group.leader.element == this; }
	}

	#endregion

	#region Occupancy

	public Vehicle OccupiedVehicle { get; set; }
	public Building OccupiedBuilding { get; set; }
	public OccupationSlot OccupiedSlot { get; set; }
	/// <summary>
	/// The building the unit's move order ends in.
	/// </summary>
	public Building DestinationBuilding { get; set; }

	/// <summary>
	/// Takes the building's least occupied slot.
	/// </summary>
	public void OccupyBuilding(Building building)
	{
		UnoccupyBuilding();
		OccupationSlot slot = building.FindFreeSlot();
		if (slot != null)
		{
			slot.numOccupying++;
			OccupiedSlot = slot;
			OccupiedBuilding = building;
		}
	}

	/// <summary>
	/// Puts the unit at its slot in the building.
	/// </summary>
	public void DeployInBuilding()
	{
		if (OccupiedBuilding != null)
		{
			xform.position = OccupiedSlot.xform.position;
			if (OccupiedSlot.isFixedFacing)
			{
				OrientableItem orientableItem = GetComponent<OrientableItem>();
				Vector3 facing = OccupiedSlot.xform.forward;
				facing.y = 0f;
				orientableItem.Facing = facing.normalized;
				xform.LookAt(xform.position + orientableItem.Facing, Vector3.up);
			}
		}
	}

	public void UnoccupyBuilding()
	{
		if (OccupiedBuilding != null)
		{
			OccupiedSlot.numOccupying--;
			OccupiedSlot = null;
			OccupiedBuilding = null;
		}
	}

	#endregion

	#region Waypoints and orders

	/// <summary>
	/// The order waiting for the player to pick its point.
	/// </summary>
	public Command PendingCommand { get; set; }

	public bool AreOrdersLocked { get; set; }
	public bool IsMoveEnabled { get; set; } = true;
	public bool IsStopEnabled { get; set; } = true;

	public GameObject OrderedTarget { get; set; }

	public Element OrderedTargetElement
	{
		get { return OrderedTarget == null ? null : OrderedTarget.GetComponent<Element>(); }
	}

	/// <summary>
	/// x at or below 0 means none.
	/// </summary>
	public Vector3 OrderedTargetPos { get; set; } = new Vector3(-1f, -1f, -1f);

	public Waypoint CurrentWaypoint
	{
		get { return currentWaypointIndex < waypoints.Count ? waypoints[currentWaypointIndex] : null; }
	}

	public Waypoint LastWaypoint
	{
		get { return waypoints.Count > 0 ? waypoints[waypoints.Count - 1] : null; }
	}

	public IEnumerable<Waypoint> Waypoints
	{
		get { return waypoints; }
	}

	public int NumberOfWaypoints
	{
		get { return waypoints.Count; }
	}

	public int CurrentWaypointIndex
	{
		get { return currentWaypointIndex; }
	}

	public bool AdvancedOrdersPopupsActive
	{
		get
		{
			SelectableItem selectableItem = GetComponent<SelectableItem>();
			return selectableItem != null && selectableItem.AdvancedPopupsActive;
		}
	}

	/// <summary>
	/// Adds a waypoint after the others, or in their place. An infantry waypoint on a building or
	/// on a vehicle it may board ends inside it. Giving the same single order again changes
	/// nothing, so orders repeated every tick keep their waypoint.
	/// </summary>
	public void AddWaypoint(Command command, Vector3 position, bool replaceExisting, bool isScripted)
	{
		if (replaceExisting)
		{
			if (waypoints.Count == 1 && CurrentWaypoint != null && CurrentWaypoint.command == command && Utility.IsWithin2D(CurrentWaypoint.xform.position, position, 1f))
			{
				return;
			}
			ClearWaypoints();
		}
		GameObject waypointObject = new GameObject(name + " Waypoint");
		waypointObject.transform.position = position;
		Waypoint waypoint = waypointObject.AddComponent<Waypoint>();
		waypoint.element = this;
		waypoint.command = command;
		waypoint.IsLocked = isScripted;
		if (classification == Classification.Infantry)
		{
			int mask = (1 << LayerMask.NameToLayer("Building")) | (1 << LayerMask.NameToLayer("Soldier"));
			foreach (Collider hit in Physics.OverlapSphere(position, 2f, mask))
			{
				Building building = Utility.GetComponentInParents(hit.gameObject, typeof(Building)) as Building;
				Vehicle vehicle = Utility.GetComponentInParents(hit.gameObject, typeof(Vehicle)) as Vehicle;
				if (building != null && building.HasVacancy)
				{
					waypoint.destinationBuilding = building;
				}
				else if (vehicle != null && vehicle.CanEmbark(this))
				{
					waypoint.destinationVehicle = vehicle;
				}
			}
		}
		waypoints.Add(waypoint);
	}

	public void ClearWaypoints()
	{
		foreach (Waypoint waypoint in waypoints)
		{
			Destroy(waypoint.gameObject);
		}
		waypoints.Clear();
		currentWaypointIndex = 0;
		DestinationBuilding = null;
	}

	/// <summary>
	/// Moves on to the next waypoint; past the last, the waypoints are cleared.
	/// </summary>
	public void AdvanceWaypoint()
	{
		if (++currentWaypointIndex >= waypoints.Count)
		{
			ClearWaypoints();
		}
	}

	public bool IsAtPosition(Vector3 position)
	{
		return Utility.IsWithin2D(xform.position, position, 2f);
	}

	/// <summary>
	/// Off the map, under water or inside a building.
	/// </summary>
	public bool IsPositionBlocked(Vector3 position)
	{
		Heightfield heightfield = BattleGlobals.Instance.Heightfield;
		return position.x < 0f || position.z < 0f || position.x > heightfield.Width || position.z > heightfield.Length ||
			heightfield.GetElevationIncludingWater(position.x, position.z) > heightfield.GetElevationIncludingBridges(position.x, position.z) ||
			Physics.CheckSphere(position, 0.5f, 1 << LayerMask.NameToLayer("Building"));
	}

	/// <summary>
	/// An order from the command buttons (sent by name from SelectableItem). Move, MoveFast,
	/// Reverse, Hunt and Target wait in PendingCommand for the point the player picks through the
	/// camera controller.
	/// </summary>
	public void HandleCommand(Command command)
	{
		if (AreOrdersLocked && command != Command.Info && command != Command.Unselect)
		{
			BattleGlobals.Instance.BattleGUI.NotifyDisabledAction();
			return;
		}
		switch (command)
		{
		case Command.Move:
		case Command.MoveFast:
		case Command.Reverse:
		case Command.Hunt:
			if (IsMoveEnabled)
			{
				PendingCommand = command;
			}
			else
			{
				BattleGlobals.Instance.BattleGUI.NotifyDisabledAction();
			}
			break;
		case Command.Target:
			PendingCommand = command;
			break;
		case Command.Stop:
			if (IsStopEnabled)
			{
				ClearWaypoints();
				PendingCommand = Command.DoNothing;
			}
			else
			{
				BattleGlobals.Instance.BattleGUI.NotifyDisabledAction();
			}
			break;
		case Command.Hide:
			IsHiding = !IsHiding;
			break;
		case Command.Disembark:
			Vehicle vehicle = GetComponent<Vehicle>();
			if (vehicle != null)
			{
				foreach (Element occupant in new List<Element>(vehicle.Occupants))
				{
					if (!occupant.IsDedicatedCrew)
					{
						vehicle.Disembark(occupant);
					}
				}
			}
			break;
		case Command.Info:
			BattleGlobals.Instance.ElementInfoGUI.Element = this;
			break;
		case Command.Unselect:
			BattleGlobals.Instance.SelectionManager.ClearSelection();
			break;
		}
	}

	/// <summary>
	/// Selects the unit with its orders popup open.
	/// </summary>
	public void HandleIconDoubleTapped()
	{
		SelectableItem selectableItem = GetComponent<SelectableItem>();
		BattleGlobals.Instance.SelectionManager.SelectSingle(selectableItem);
		selectableItem.AdvancedOrdersPopupActive = true;
	}

	public void ClearOrderedTarget()
	{
		OrderedTarget = null;
		OrderedTargetPos = new Vector3(-1f, -1f, -1f);
	}

	#endregion

	#region Munitions and components

	/// <summary>
	/// The munitions of the unit's own weapons.
	/// </summary>
	public IEnumerable<Munition> Munitions
	{
		get { return GetComponentsInChildren<Munition>(); }
	}

	/// <summary>
	/// The unit's own munitions and the external ones it can call on.
	/// </summary>
	public IEnumerable<Munition> AllMunitions
	{
		get
		{
			foreach (Munition munition in Munitions)
			{
				yield return munition;
			}
			foreach (Munition munition in externalMunitions)
			{
				yield return munition;
			}
		}
	}

	public IEnumerable<ElementComponent> ElementComponents
	{
		get { return GetComponentsInChildren<ElementComponent>(); }
	}

	public CollisionManager CollisionManager
	{
		get { return GetComponentInChildren<CollisionManager>(); }
	}

	public void AddExternalMunitions(List<Munition> munitions)
	{
		externalMunitions.AddRange(munitions);
	}

	#endregion

	#region Knowledge, visibility and display

	public bool isKnownToLocalPlayer
	{
		get { return IsKnownToPlayer(BattleGlobals.Instance.LocalPlayer); }
	}

	/// <summary>
	/// Set with the unit's visibility to the local player.
	/// </summary>
	public bool IsVisible
	{
		set { isVisible = value; }
	}

	/// <summary>
	/// One icon stands for a group or a unit on its own, while it is seen and in view.
	/// </summary>
	public bool IsIconVisible
	{
		get
		{
			return isVisible && !IsDown && OccupiedVehicle == null && (group == null || IsLeader) &&
				IconViewportPos.z > 0f && IconViewportPos.x >= 0f && IconViewportPos.x <= 1f && IconViewportPos.y >= 0f && IconViewportPos.y <= 1f;
		}
	}

	public Vector3 IconViewportPos { get; set; }

	/// <summary>
	/// A player knows its own units and those its units have spotted.
	/// </summary>
	public bool IsKnownToPlayer(CmPlayer player)
	{
		return player.Id == playerId || System.Linq.Enumerable.Contains(player.KnownSimulationObjects, this);
	}

	/// <summary>
	/// Shows text floating up from worldPos.
	/// </summary>
	public void Announce(string text, Vector3 worldPos)
	{
		if (announcement == null)
		{
			announcement = new GameObject(name + " Announcement").AddComponent<Announcement>();
		}
		announcement.Announce(text, worldPos);
	}

	#endregion

	#region ISimulator

	public SimulationStep Steps
	{
		get { return SimulationStep.Update; }
	}

	public Element OwningElement
	{
		get { return this; }
	}

	public void SimulationEarliestUpdate()
	{
	}

	public void SimulationEarlyUpdate()
	{
	}

	/// <summary>
	/// Suppression wears off; once below the alert threshold a broken unit rallies.
	/// </summary>
	public void SimulationUpdate()
	{
		Suppression = Mathf.Max(0f, Suppression - suppressionRecoveryRate * BattleGlobals.Instance.SimulationFrameTime);
		if (IsBroken && Suppression < SuppressionAlertThreshold)
		{
			IsBroken = false;
		}
	}

	public void SimulationLateUpdate()
	{
	}

	#endregion
}
