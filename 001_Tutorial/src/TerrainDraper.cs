/*
 * When it starts, replaces the object's shared mesh with a copy whose vertices are snapped onto
 * the battlefield heightfield and raised by verticalOffset. Colors, uvs, normals and triangles are
 * copied over unchanged.
 */
using UnityEngine;

public class TerrainDraper : MonoBehaviour {

  public float verticalOffset = 0.2f;

  public Transform xform;

  void Awake() {
    xform = transform;
  }

	// Use this for initialization
	void Start () {
    MeshFilter filter = this.GetComponent<MeshFilter>();
    Mesh originalMesh = filter.sharedMesh;
    Mesh newMesh = new Mesh();
    newMesh.name = "DrapedMesh";

    // verices
    Vector3[] vertices = new Vector3[originalMesh.vertices.Length];
    // Vertices are treated as offsets from the object's position, ignoring rotation and scale.
    // Each one is moved to world space, snapped to the ground, then shifted back.
    Vector3 offset = this.xform.position;
    for (int i = 0; i < originalMesh.vertices.Length; ++i) {
      // Each vertex takes its height from Heightfield.GetPosition and is then raised by
      // verticalOffset.
      vertices[i] = BattleGlobals.Instance.Heightfield.GetPosition(offset + originalMesh.vertices[i]);
      vertices[i] -= offset;
      vertices[i].y += this.verticalOffset;
    }
    newMesh.vertices = vertices;

    // colors
    if (originalMesh.colors != null) {
      Color[] colors = new Color[originalMesh.colors.Length];
      for (int i = 0; i < originalMesh.colors.Length; ++i) {
        colors[i] = new Color(originalMesh.colors[i].r, originalMesh.colors[i].g, originalMesh.colors[i].b, originalMesh.colors[i].a);
      }
      newMesh.colors = colors;
    }

    // uvs
    if (originalMesh.uv != null) {
      Vector2[] uvs = new Vector2[originalMesh.uv.Length];
      for (int i = 0; i < originalMesh.uv.Length; ++i) {
        uvs[i] = new Vector2(originalMesh.uv[i].x, originalMesh.uv[i].y);
      }
      newMesh.uv = uvs;
    }

    // normals
    if (originalMesh.normals != null) {
      Vector3[] normals = new Vector3[originalMesh.normals.Length];
      for (int i = 0; i < originalMesh.normals.Length; ++i) {
        normals[i] = new Vector3(originalMesh.normals[i].x, originalMesh.normals[i].y, originalMesh.normals[i].z);
      }
      newMesh.normals = normals;
    }

    // triangles
    int[] tri = new int[originalMesh.triangles.Length];
    for (int i = 0; i < originalMesh.triangles.Length; ++i) { tri[i] = originalMesh.triangles[i]; }
    newMesh.triangles = tri;

    // The new mesh is assigned only to this filter, so the original shared mesh object is left
    // unmodified.
    filter.sharedMesh = newMesh;
	}
}
