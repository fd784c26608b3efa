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
		MeshFilter meshFilter = go.GetComponent<MeshFilter>();
		Mesh mesh = new Mesh();
		mesh.name = go.name + "Plane";
		// Corners top-right, top-left, bottom-left, bottom-right, the order BillboardAnimation
		// writes its uvs in.
		mesh.vertices = Quad(new Vector3(0.5f, 0f, 0f), new Vector3(0f, 0.5f, 0f));
		mesh.uv = new Vector2[] { new Vector2(1f, 1f), new Vector2(0f, 1f), new Vector2(0f, 0f), new Vector2(1f, 0f) };
		mesh.triangles = new int[] { 0, 1, 2, 2, 3, 0 };
		mesh.RecalculateNormals();
		meshFilter.mesh = mesh;
		if (sizeToScreen)
		{
			FitPlaneToScreen(meshFilter, distanceFromCamera, -Camera.main.transform.forward);
		}
	}

	/// <summary>
	/// Resizes the quad to fill the screen at distanceFromCamera, facing along facing.
	/// </summary>
	public static void FitPlaneToScreen(MeshFilter meshFilter, float distanceFromCamera, Vector3 facing)
	{
		Camera camera = Camera.main;
		float halfHeight = distanceFromCamera * (float)Math.Tan(camera.fieldOfView * Math.PI / 360.0);
		float halfWidth = halfHeight * Screen.width / Screen.height;
		// The quad lies across facing, upright to the camera.
		Vector3 normal = facing.normalized;
		Vector3 up = camera.transform.TransformPoint(Vector3.up) - camera.transform.position;
		Vector3 right = new Vector3(up.y * normal.z - up.z * normal.y, up.z * normal.x - up.x * normal.z, up.x * normal.y - up.y * normal.x);
		Transform xform = meshFilter.transform;
		Vector3 origin = xform.position;
		Vector3[] corners = Quad(right.normalized * halfWidth, up.normalized * halfHeight);
		for (int i = 0; i < corners.Length; i++)
		{
			corners[i] = xform.InverseTransformPoint(origin + corners[i]);
		}
		meshFilter.mesh.vertices = corners;
	}

	private static Vector3[] Quad(Vector3 halfRight, Vector3 halfUp)
	{
		return new Vector3[] { halfRight + halfUp, halfUp - halfRight, -halfRight - halfUp, halfRight - halfUp };
	}
}
