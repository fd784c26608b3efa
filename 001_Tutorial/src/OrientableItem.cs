using System;
using UnityEngine;

/// <summary>
/// The facing of a unit: a flat unit vector on the ground plane.
/// </summary>
public class OrientableItem : MonoBehaviour
{
	/// <summary>
	/// The value behind Facing.
	/// </summary>
	public Vector3 facing = Vector3.forward;

	public Vector3 Facing
	{
		get { return facing; }
		set { facing = value; }
	}

	/// <summary>
	/// The facing quantised to the eight rows of the unit's sprite sheet, as seen from the camera.
	/// </summary>
	public FixedFacing FixedFacing
	{
		get
		{
			// The angle from facing the viewer, counter-clockwise seen from above, in eighths;
			// the enum runs the other way round from Down.
			Vector3 toViewer = Camera.main == null ? -Vector3.forward : -Camera.main.transform.forward;
			float angle = Mathf.DeltaAngle(GetAbsoluteGroundAngleDegrees(toViewer), GetAbsoluteGroundAngleDegrees(facing));
			int eighth = (int)Math.Round(-angle / 45f);
			return (FixedFacing)((eighth + 8) % 8);
		}
	}

	/// <summary>
	/// The angle of a ground vector from world x, counter-clockwise seen from above, in degrees.
	/// </summary>
	public static float GetAbsoluteGroundAngleDegrees(Vector3 v)
	{
		return Mathf.Atan2(v.z, v.x) * Mathf.Rad2Deg;
	}
}
