using UnityEngine;

/// <summary>
/// Holds the waypoint the player is dragging, if any.
/// </summary>
public class WaypointEditor : MonoBehaviour
{
	public Waypoint Waypoint { get; set; }
}
