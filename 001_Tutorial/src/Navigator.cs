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
		Moving
	}

	public INavigableObject NavObject { get; set; }

	/// <summary>
	/// The building the unit is walking into, or null.
	/// </summary>
	public Building BuildingBeingEntered { get; private set; }

	/// <summary>
	/// One simulation step of movement; Idle when there is nowhere to go.
	/// </summary>
	public NavigationState Navigate()
	{
		throw new NotImplementedException();
	}
}
