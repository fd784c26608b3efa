/// <summary>
/// The waypoint an element was heading for from a given simulation time on.
/// </summary>
public class WaypointSnapshot
{
	public int currentWaypointIndex;
	public float time;
}
