using UnityEngine;

/// <summary>
/// A point an element is ordered to, with the order that takes it there and where it ends (a
/// building to enter, a vehicle to board).
/// </summary>
public class Waypoint : MonoBehaviour
{
	public Element element;
	public Command command;
	public Vehicle destinationVehicle;
	public Building destinationBuilding;
	public Transform xform;

	/// <summary>
	/// A locked waypoint cannot be dragged by the player.
	/// </summary>
	public bool IsLocked { get; set; }

	void Awake()
	{
		xform = transform;
	}
}
