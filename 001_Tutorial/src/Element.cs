using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The record of one unit on the battlefield (a squad, a gun, a vehicle): who owns it and what it
/// is, its morale, the orders and waypoints it follows, the building or vehicle it occupies, its
/// munitions and parts, and what the players know of it.
/// </summary>
public class Element : MonoBehaviour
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

	void Awake()
	{
		xform = transform;
		foreach (ElementComponent component in GetComponentsInChildren<ElementComponent>())
		{
			component.Element = this;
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

	public BehaviorStateSnapshot.BehaviorState BehaviorState { get; set; }

	/// <summary>
	/// From 0 to 1.
	/// </summary>
	public float Suppression { get; set; }

	public bool IsBroken { get; set; }
	public bool CanBreak { get; set; }
	public bool IgnoreSuppression { get; set; }
	public bool IsDedicatedCrew { get; set; }
	public bool IsHiding { get; set; }
	public bool IsInvincible { get; set; }
	public bool IsPendingReinforcement { get; set; }

	/// <summary>
	/// Simulation time of the unit's last movement and of its last shot.
	/// </summary>
	public float PreviousMoveTime { get; set; }
	public float PreviousShootTime { get; set; }

	public Vector3 Velocity { get; set; }

	public void Suppress(float amount)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Whether the unit does its costly work (spotting, behaviour) in this simulation frame.
	/// </summary>
	public bool ShouldProcessThisFrame
	{
		get { throw new NotImplementedException(); }
	}

	public bool CanMove
	{
		get { throw new NotImplementedException(); }
	}

	/// <summary>
	/// In metres per second.
	/// </summary>
	public float MaxMovementSpeed
	{
		get { throw new NotImplementedException(); }
	}

	#endregion

	#region Group

	public Group Group
	{
		get { throw new NotImplementedException(); }
	}

	public bool IsLeader
	{
		get { throw new NotImplementedException(); }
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

	public void OccupyBuilding(Building building)
	{
		throw new NotImplementedException();
	}

	public void DeployInBuilding()
	{
		throw new NotImplementedException();
	}

	public void UnoccupyBuilding()
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Waypoints and orders

	/// <summary>
	/// The order waiting for the player to pick its point.
	/// </summary>
	public Command PendingCommand { get; set; }

	public bool AreOrdersLocked { get; set; }
	public bool IsMoveEnabled { get; set; }
	public bool IsStopEnabled { get; set; }

	public GameObject OrderedTarget { get; set; }

	public Element OrderedTargetElement
	{
		get { return OrderedTarget == null ? null : OrderedTarget.GetComponent<Element>(); }
	}

	public Vector3 OrderedTargetPos { get; set; }

	public Waypoint CurrentWaypoint
	{
		get { throw new NotImplementedException(); }
	}

	public Waypoint LastWaypoint
	{
		get { throw new NotImplementedException(); }
	}

	public int NumberOfWaypoints
	{
		get { throw new NotImplementedException(); }
	}

	public int CurrentWaypointIndex
	{
		get { throw new NotImplementedException(); }
	}

	public bool AdvancedOrdersPopupsActive
	{
		get { throw new NotImplementedException(); }
	}

	public void AddWaypoint(Command command, Vector3 position, bool replaceExisting, bool isScripted)
	{
		throw new NotImplementedException();
	}

	public void ClearWaypoints()
	{
		throw new NotImplementedException();
	}

	public bool IsAtPosition(Vector3 position)
	{
		throw new NotImplementedException();
	}

	public bool IsPositionBlocked(Vector3 position)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// An order from the command buttons (sent by name from SelectableItem).
	/// </summary>
	public void HandleCommand(Command command)
	{
		throw new NotImplementedException();
	}

	public void HandleIconDoubleTapped()
	{
		throw new NotImplementedException();
	}

	public void ClearOrderedTarget()
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Munitions and components

	/// <summary>
	/// The munitions of the unit's own weapons.
	/// </summary>
	public IEnumerable<Munition> Munitions
	{
		get { throw new NotImplementedException(); }
	}

	/// <summary>
	/// The unit's own munitions and the external ones it can call on.
	/// </summary>
	public IEnumerable<Munition> AllMunitions
	{
		get { throw new NotImplementedException(); }
	}

	public IEnumerable<ElementComponent> ElementComponents
	{
		get { throw new NotImplementedException(); }
	}

	public CollisionManager CollisionManager
	{
		get { throw new NotImplementedException(); }
	}

	public void AddExternalMunitions(List<Munition> munitions)
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Knowledge, visibility and display

	public bool isKnownToLocalPlayer
	{
		get { throw new NotImplementedException(); }
	}

	public bool IsVisible
	{
		set { throw new NotImplementedException(); }
	}

	public bool IsIconVisible
	{
		get { throw new NotImplementedException(); }
	}

	public Vector3 IconViewportPos { get; set; }

	public bool IsKnownToPlayer(CmPlayer player)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Shows text floating up from worldPos.
	/// </summary>
	public void Announce(string text, Vector3 worldPos)
	{
		throw new NotImplementedException();
	}

	#endregion
}
