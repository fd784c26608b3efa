using UnityEngine;

/// <summary>
/// Position and facing of one simulation object at a given simulation time.
/// </summary>
public class PositionSnapshot
{
	public int SimulationObjectId { get; set; }
	public Vector3 position;
	public Vector3 facing;
	public float time;
}
