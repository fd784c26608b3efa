using System;
using UnityEngine;

/// <summary>
/// The battlefield's ground heights over x in 0..Width and z in 0..Length, with its water and
/// bridges, and ray tests against the ground.
/// </summary>
public class Heightfield : MonoBehaviour
{
	public float Width
	{
		get { throw new NotImplementedException(); }
	}

	public float Length
	{
		get { throw new NotImplementedException(); }
	}

	/// <summary>
	/// The ground height at (x, z).
	/// </summary>
	public float GetElevation(float x, float z)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The ground height under p; p.y is ignored.
	/// </summary>
	public float GetElevation(Vector3 p)
	{
		return GetElevation(p.x, p.z);
	}

	/// <summary>
	/// The higher of the ground and the water surface.
	/// </summary>
	public float GetElevationIncludingWater(float x, float z)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The bridge deck where there is one, else the ground.
	/// </summary>
	public float GetElevationIncludingBridges(float x, float z)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// p moved onto the ground.
	/// </summary>
	public Vector3 GetPosition(Vector3 p)
	{
		return new Vector3(p.x, GetElevation(p.x, p.z), p.z);
	}

	/// <summary>
	/// The distance along the ray to the first ground hit within maxDistance, with the hit in
	/// hitPoint; negative when the ray hits no ground.
	/// </summary>
	public float RayTrace(Ray ray, float maxDistance, ref Vector3 hitPoint)
	{
		throw new NotImplementedException();
	}
}
