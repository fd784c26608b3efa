using UnityEngine;

/// <summary>
/// Records one shot fired by a simulation object during a turn, for playback.
/// </summary>
public class ShotSnapshot {

	public int SimulationObjectId { get; set; }
	public int WeaponId { get; set; }

	/// <summary>
	/// The time offset (in seconds) since the start of the turn.
	/// </summary>
	public float shootTime { get; set; }
	
	public int munitionId { get; set; }
	public Vector3 velocity { get; set; }
	public float duration { get; set; }
	public Vector3 origin { get; set; }

	/// <summary>
	/// Total ammo left in container after shot. Decrements monotonically regardless
	/// of whether element is changing ammo crates or having crates depleted.
	/// </summary>
	public short munitionRemaining { get; set; }
	
	/// <summary>
	/// Set once the shot has been replayed, so playback does not fire it a second time.
	/// </summary>
	public bool hasPlayed { get; set; }
}
