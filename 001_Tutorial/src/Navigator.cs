using System;
using UnityEngine;

/// <summary>
/// Moves a unit one simulation step at a time toward its current waypoint, within its speed,
/// acceleration and turn rate, over the ground.
/// </summary>
public class Navigator : MonoBehaviour
{
	public enum NavigationState
	{
		Idle,
		Moving,
		Turning,
		Blocked
	}

	/// <summary>
	/// Metres from a point at which it counts as reached.
	/// </summary>
	public float arrivalDistance = 1f;

	private Transform xform;
	private Vector3 formationPosition;

	void Awake()
	{
		xform = transform;
	}

	public INavigableObject NavObject { get; set; }

	/// <summary>
	/// The building the unit is walking into, or null.
	/// </summary>
	public Building BuildingBeingEntered { get; private set; }

	/// <summary>
	/// The place a group member keeps in its group's formation, set by the formation.
	/// </summary>
	public Vector3 FormationPosition
	{
		get { return formationPosition; }
		set { formationPosition = value; HasFormationPosition = true; }
	}

	public bool HasFormationPosition { get; private set; }

	/// <summary>
	/// One simulation step of movement; Idle when there is nowhere to go.
	/// </summary>
	public NavigationState Navigate()
	{
		Element element = NavObject.Element;
		Vector3 start = xform.position;
		BuildingBeingEntered = null;
		NavigationState state = Step(element);
		if (state == NavigationState.Idle || state == NavigationState.Blocked)
		{
			NavObject.CurrentSpeed = 0f;
		}
		Vector3 moved = xform.position - start;
		moved.y = 0f;
		element.Velocity = moved * (1f / BattleGlobals.Instance.SimulationFrameTime);
		if (moved.sqrMagnitude > 0f)
		{
			element.PreviousMoveTime = BattleGlobals.Instance.SimulationTimeTotal;
		}
		return state;
	}

	/// <summary>
	/// A leader or a unit on its own follows its waypoints; a group member follows its leader into
	/// vehicles and buildings, and otherwise keeps its place in the formation.
	/// </summary>
	private NavigationState Step(Element element)
	{
		if (element.IsBroken || NavObject.MaxPossibleSpeed <= 0f)
		{
			return NavigationState.Idle;
		}
		bool isFollower = element.Group != null && !element.IsLeader && element.Group.leader != null;
		Element leader = isFollower ? element.Group.leader.element : element;
		Waypoint waypoint = leader.CurrentWaypoint;
		Vehicle vehicle = null;
		Building building = null;
		if (isFollower)
		{
			vehicle = leader.OccupiedVehicle != null ? leader.OccupiedVehicle : waypoint != null ? waypoint.destinationVehicle : null;
			if (vehicle == null)
			{
				building = leader.OccupiedBuilding != null ? leader.OccupiedBuilding : waypoint != null ? waypoint.destinationBuilding : null;
			}
		}
		else if (waypoint != null)
		{
			vehicle = waypoint.destinationVehicle;
			building = waypoint.destinationBuilding != null ? waypoint.destinationBuilding : waypoint == element.LastWaypoint ? element.DestinationBuilding : null;
		}

		// Getting off is the soldier's own business (Soldier.PositionInVehicle) unless the unit
		// follows a leader who is not aboard.
		if (element.OccupiedVehicle != null)
		{
			if (!isFollower || element.OccupiedVehicle == vehicle)
			{
				return NavigationState.Idle;
			}
			element.OccupiedVehicle.Disembark(element);
		}
		if (element.OccupiedBuilding != null && (element.OccupiedBuilding == building || (!isFollower && waypoint == null)))
		{
			if (!isFollower && waypoint != null)
			{
				element.AdvanceWaypoint();
			}
			return NavigationState.Idle;
		}

		Vector3 target;
		if (vehicle != null)
		{
			target = vehicle.transform.position;
		}
		else if (building != null)
		{
			BuildingEntry entry = building.GetClosestEntry(element);
			target = entry != null ? entry.xform.position : building.xform.position;
			BuildingBeingEntered = building;
		}
		else if (!isFollower && waypoint != null)
		{
			target = waypoint.xform.position;
		}
		else if (isFollower && HasFormationPosition)
		{
			target = formationPosition;
		}
		else
		{
			return NavigationState.Idle;
		}

		if (element.OccupiedBuilding != null)
		{
			// Out through the door nearest to where the unit is going.
			Building previous = element.OccupiedBuilding;
			element.UnoccupyBuilding();
			BuildingEntry exit = previous.GetClosestEntry(target);
			if (exit != null)
			{
				xform.position = exit.xform.position;
			}
		}

		Command command = waypoint != null ? waypoint.command : Command.Move;
		if (!isFollower && command == Command.Hunt && NavObject.HasLOF)
		{
			return NavigationState.Idle;
		}
		Vector3 offset = target - xform.position;
		offset.y = 0f;
		float distance = offset.magnitude;
		if (distance <= (vehicle != null ? arrivalDistance + 3f : arrivalDistance))
		{
			return Arrive(element, isFollower, vehicle, building);
		}
		return MoveToward(offset * (1f / distance), distance, command, isFollower);
	}

	/// <summary>
	/// Turns toward the direction (away from it when reversing) and moves along it once facing
	/// it closely enough.
	/// </summary>
	private NavigationState MoveToward(Vector3 direction, float distance, Command command, bool isFollower)
	{
		float dt = BattleGlobals.Instance.SimulationFrameTime;
		bool isReversing = command == Command.Reverse;
		float turnNeeded = Mathf.DeltaAngle(OrientableItem.GetAbsoluteGroundAngleDegrees(NavObject.Facing),
			OrientableItem.GetAbsoluteGroundAngleDegrees(isReversing ? -direction : direction));
		float maxTurn = NavObject.TurnRate * dt;
		float turn = Mathf.Clamp(turnNeeded, -maxTurn, maxTurn);
		if (turn != 0f)
		{
			// AngleAxis about up turns opposite to the ground angle.
			NavObject.Turn(Quaternion.AngleAxis(-turn, Vector3.up));
		}
		if (Mathf.Abs(turnNeeded - turn) > (NavObject.NeedsCarefulAreaHandling ? 10f : 45f))
		{
			NavObject.CurrentSpeed = 0f;
			return NavigationState.Turning;
		}

		// Members keep up with a leader moving fast.
		float maxSpeed = isFollower && command == Command.MoveFast ? NavObject.MaxPossibleSpeed : NavObject.MaxNavigationSpeed;
		float speed = Math.Min(Math.Min(NavObject.CurrentSpeed + NavObject.AccelerationRate * dt, maxSpeed), distance / dt);
		NavObject.CurrentSpeed = speed;
		Vector3 next = xform.position + direction * (speed * dt);
		Heightfield heightfield = BattleGlobals.Instance.Heightfield;
		float ground = heightfield.GetElevationIncludingBridges(next.x, next.z);
		if (next.x < 0f || next.z < 0f || next.x > heightfield.Width || next.z > heightfield.Length ||
			heightfield.GetElevationIncludingWater(next.x, next.z) > ground)
		{
			return NavigationState.Blocked;
		}
		next.y = ground;
		xform.position = next;
		ISimulationObject simulationObject = NavObject as ISimulationObject;
		if (simulationObject != null)
		{
			simulationObject.HandlePlaced();
		}
		return NavigationState.Moving;
	}

	private NavigationState Arrive(Element element, bool isFollower, Vehicle vehicle, Building building)
	{
		if (vehicle != null)
		{
			if (vehicle.Embark(element))
			{
				xform.position = element.OccupiedSlot.xform.position;
			}
			else if (!isFollower)
			{
				element.AdvanceWaypoint();
			}
		}
		else if (building != null)
		{
			element.OccupyBuilding(building);
			element.DeployInBuilding();
			BuildingBeingEntered = null;
			if (!isFollower)
			{
				element.AdvanceWaypoint();
			}
		}
		else if (!isFollower)
		{
			element.AdvanceWaypoint();
		}
		return NavigationState.Idle;
	}
}
