// Stand-in for the Vectrosity line-drawing plug-in: lines are plain holders and nothing is drawn.
using UnityEngine;

public enum LineType { Continuous, Discrete }
public enum Joins { Fill, Weld, None }

public class VectorLine {
	public string name;
	public Vector3[] points3;
	public Color color;
	public Material material;
	public float lineWidth;
	public LineType lineType;
	public Joins joins;
	public bool active = true;
	public VectorLine(string lineName, Vector3[] linePoints, Color color, Material lineMaterial, float width, LineType lineType, Joins joins) {
		name = lineName; points3 = linePoints; this.color = color; material = lineMaterial; lineWidth = width; this.lineType = lineType; this.joins = joins;
	}
}

public static class Vector {
	public static void DrawLine3D(VectorLine line) { }
	/// <summary>
	/// Only nulls the reference; Vectrosity's DestroyLine also destroys the line's mesh and object.
	/// </summary>
	public static void DestroyLine(ref VectorLine line) { line = null; }
}
