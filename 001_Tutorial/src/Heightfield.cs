using System;
using UnityEngine;

/// <summary>
/// The battlefield's ground heights over x in 0..Width and z in 0..Length, with its water and
/// bridges, and ray tests against the ground.
/// </summary>
public class Heightfield : MonoBehaviour
{
	/// <summary>
	/// The grid: numColumns by numRows samples cellSize apart, row by row from z = 0.
	/// </summary>
	public float cellSize = 10f;
	public int numColumns;
	public int numRows;
	public float[] heights;
	/// <summary>
	/// Ground below this height is under water.
	/// </summary>
	public float waterLevel = -1000f;
	/// <summary>
	/// Each bridge's deck covers its bounds in x and z at the bounds' top.
	/// </summary>
	public Bounds[] bridges = new Bounds[0];

	private float minHeight, maxHeight;
	private bool hasHeightRange;

	public float Width
	{
		get { return (numColumns - 1) * cellSize; }
	}

	public float Length
	{
		get { return (numRows - 1) * cellSize; }
	}

	/// <summary>
	/// The ground height at (x, z).
	/// </summary>
	public float GetElevation(float x, float z)
	{
		float fx = Mathf.Clamp(x / cellSize, 0f, numColumns - 1), fz = Mathf.Clamp(z / cellSize, 0f, numRows - 1);
		int x0 = Math.Min((int)fx, numColumns - 2), z0 = Math.Min((int)fz, numRows - 2);
		float tx = fx - x0, tz = fz - z0;
		float near = Mathf.Lerp(heights[z0 * numColumns + x0], heights[z0 * numColumns + x0 + 1], tx);
		float far = Mathf.Lerp(heights[(z0 + 1) * numColumns + x0], heights[(z0 + 1) * numColumns + x0 + 1], tx);
		return Mathf.Lerp(near, far, tz);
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
		return Mathf.Max(GetElevation(x, z), waterLevel);
	}

	/// <summary>
	/// The bridge deck where there is one, else the ground.
	/// </summary>
	public float GetElevationIncludingBridges(float x, float z)
	{
		float elevation = GetElevation(x, z);
		foreach (Bounds bridge in bridges)
		{
			if (x >= bridge.min.x && x <= bridge.max.x && z >= bridge.min.z && z <= bridge.max.z)
			{
				elevation = Mathf.Max(elevation, bridge.max.y);
			}
		}
		return elevation;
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
		if (!hasHeightRange)
		{
			minHeight = float.MaxValue;
			maxHeight = float.MinValue;
			foreach (float h in heights)
			{
				minHeight = Math.Min(minHeight, h);
				maxHeight = Math.Max(maxHeight, h);
			}
			hasHeightRange = true;
		}
		// Only the part of the ray over the grid and between its lowest and highest ground (less and
		// more a metre, so ground at either height is still hit past rounding) can hit, which also
		// bounds a ray of unlimited length.
		Vector3 o = ray.origin, d = ray.direction;
		float start = 0f, end = maxDistance;
		if (!Clip(o.x, d.x, 0f, Width, ref start, ref end) || !Clip(o.y, d.y, minHeight - 1f, maxHeight + 1f, ref start, ref end)
			|| !Clip(o.z, d.z, 0f, Length, ref start, ref end))
		{
			return -1f;
		}
		// March in half cells until the ray is below the ground, then close in by bisection.
		float step = cellSize * 0.5f;
		for (float near = start; near <= end; near += step)
		{
			float far = Math.Min(near + step, end);
			if (IsBelowGround(o + d * far))
			{
				if (IsBelowGround(o + d * near))
				{
					far = near;
				}
				for (int i = 0; i < 16 && far > near; i++)
				{
					float mid = (near + far) * 0.5f;
					if (IsBelowGround(o + d * mid))
					{
						far = mid;
					}
					else
					{
						near = mid;
					}
				}
				hitPoint = o + d * far;
				return far;
			}
			if (far >= end)
			{
				break;
			}
		}
		return -1f;
	}

	private bool IsBelowGround(Vector3 p)
	{
		return p.y <= GetElevation(p.x, p.z);
	}

	/// <summary>
	/// Narrows [start, end] to where origin + t * direction lies between min and max on one axis.
	/// </summary>
	private static bool Clip(float origin, float direction, float min, float max, ref float start, ref float end)
	{
		if (Math.Abs(direction) < 1e-6f)
		{
			return origin >= min && origin <= max;
		}
		float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
		start = Math.Max(start, Math.Min(t1, t2));
		end = Math.Min(end, Math.Max(t1, t2));
		return start <= end;
	}
}
