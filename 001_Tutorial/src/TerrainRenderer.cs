/*
 * In Awake, builds a mesh from a Unity Terrain's heightmap and assigns it to the MeshFilter. It
 * makes one vertex per heightmap sample, spaced by heightmapScale, with heights from SampleHeight
 * and uvs spanning 0 to 1. It adds two triangles per cell and sets bounds from the largest height.
 * terrain must be assigned before Awake runs.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshFilter))]
public class TerrainRenderer : MonoBehaviour {

  public Terrain terrain;
  Mesh mesh;

	// Use this for initialization
	void Awake () {
    mesh = new Mesh();
    Vector3[] verts = new Vector3[terrain.terrainData.heightmapWidth * terrain.terrainData.heightmapHeight];
    Vector2[] uvs = new Vector2[verts.Length];
    Vector3[] normals = new Vector3[verts.Length];

    Vector3 v;
    v = new Vector3();
    float maxHeight = 0;

    // this loop es hella slow
    v.x = 0;
    v.z = 0;
    // Distance to the far edge on each axis, used to scale the uvs. Example: a width of 513 at
    // scale 2 gives 1024.
    float maxX = ((terrain.terrainData.heightmapWidth - 1) * terrain.terrainData.heightmapScale.x), maxZ = ((terrain.terrainData.heightmapHeight - 1) * terrain.terrainData.heightmapScale.z);
    for (int i = 0; i < verts.Length; i++) {
      verts[i] = new Vector3(v.x, terrain.SampleHeight(v), v.z);
      if (verts[i].y > maxHeight) {
        maxHeight = verts[i].y;
      }
      uvs[i] = new Vector2(v.x / maxX, v.z / maxZ);
      normals[i] = terrain.terrainData.GetInterpolatedNormal(v.x, v.z);

      v.x += terrain.terrainData.heightmapScale.x;
      // Wraps to the next row after the last column, so vertex i is column i mod width and row
      // i / width.
      if ((i + 1) % terrain.terrainData.heightmapWidth == 0) {
        v.x = 0;
        v.z += terrain.terrainData.heightmapScale.z;
      }
    }
    mesh.vertices = verts;
    mesh.uv = uvs;
    mesh.uv2 = uvs;
    mesh.normals = normals;

    // build triangles
    List<int> tris = new List<int>();
    for (int y = 0; y < terrain.terrainData.heightmapHeight - 1; y++) {
      for (int x = 0; x < terrain.terrainData.heightmapWidth - 1; x++) {
        // For cell index i and width w, the two triangles are (i+1, i, i+w) and (i+1, i+w, i+w+1).
        int index = y * terrain.terrainData.heightmapWidth + x;
        tris.Add(index + 1);
        tris.Add(index);
        tris.Add(index + terrain.terrainData.heightmapWidth);
        tris.Add(index + 1);
        tris.Add(index + terrain.terrainData.heightmapWidth);
        tris.Add(index + 1 + terrain.terrainData.heightmapWidth);
      }
    }
    mesh.triangles = tris.ToArray();
    GetComponent<MeshFilter>().mesh = mesh;
    // The bounds are centred on half the horizontal extent, with a vertical size equal to the
    // largest sampled height.
    mesh.bounds = new Bounds(
      new Vector3(terrain.terrainData.heightmapWidth * terrain.terrainData.heightmapScale.x * 0.5f, 0, terrain.terrainData.heightmapHeight * terrain.terrainData.heightmapScale.z * 0.5f),
      new Vector3(terrain.terrainData.heightmapWidth * terrain.terrainData.heightmapScale.x, maxHeight, terrain.terrainData.heightmapWidth * terrain.terrainData.heightmapScale.z)
    );
    // Replaces the normals sampled from the terrain with ones computed from the triangles.
    mesh.RecalculateNormals();
	}
}
