using UnityEngine;

/// <summary>
/// Records where and how one round of a weapon landed during a turn, for playback.
/// </summary>
public class ImpactSnapshot
{
	public enum ImpactType
	{
		HitGround,
		HitWood,
		HitFlesh,
		HitMetal,
		PenetrateMetal,
		Metal = HitMetal
	}

	public enum AnnouncementType
	{
		None,
		Penetrate,
		NoPenetrate,
		Ricochet
	}

	public int SimulationObjectId { get; set; }
	public int WeaponId { get; set; }

	public Vector3 impactPos;
	public float impactTime;
	public ImpactType impactType;
	public int munitionId;
	public AnnouncementType announcementType;

	/// <summary>
	/// Set once the impact has been replayed, so playback does not show it a second time.
	/// </summary>
	public bool hasPlayed;
}
