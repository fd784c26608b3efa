using System;
using UnityEngine;

/// <summary>
/// Builds the flat quad a billboard is drawn on, and fits it to the screen.
/// </summary>
public static class PlaneBuilder
{
	/// <summary>
	/// Gives the object a quad mesh, sized to fill the screen at distanceFromCamera when
	/// sizeToScreen is set.
	/// </summary>
	public static void AttachPlaneMesh(GameObject go, bool sizeToScreen, float distanceFromCamera)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Resizes the quad to fill the screen at distanceFromCamera, facing along facing.
	/// </summary>
	public static void FitPlaneToScreen(MeshFilter meshFilter, float distanceFromCamera, Vector3 facing)
	{
		throw new NotImplementedException();
	}
}
