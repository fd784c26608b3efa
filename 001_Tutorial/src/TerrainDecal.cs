/*
 * Lays a flat square decal over the battlefield heightfield using two grids, 6×6 and 3×3 vertices,
 * chosen through IsHighDetail. Init builds both meshes once, selects high detail and calls Layout.
 * Layout samples the ground under each vertex of the active mesh and writes the local height back.
 */
using UnityEngine;

public class TerrainDecal : MonoBehaviour {

  public Transform xform;

  private Mesh meshHigh;
  private Mesh meshLow;
  private Mesh activeMesh;
  /// <summary>
  /// Refers to verticesHigh or verticesLow, the arrays returned by BuildMesh, so Layout edits them
  /// in place.
  /// </summary>
  private Vector3[] activeVertices;
  private Vector3[] verticesHigh;
  private Vector3[] verticesLow;
  private bool isHighDetail;

  private MeshFilter meshFilter;

	// Use this for initialization
	public void	Awake () {
    xform = transform;
  }
	
	// Update is called once per frame
	void Update () {
	}

  public void Init() {
    // Runs only once, since meshFilter is set here, and only when BattleGlobals exists, because
    // Layout reads its heightfield.
    if ((BattleGlobals.Instance != null) && (meshFilter == null)) {
      this.meshFilter = GetComponent<MeshFilter>();
      if (this.meshFilter == null) { Debug.LogWarning("Missing MeshFilter on " + this.gameObject.name); }
      meshHigh = BuildMesh(6, out verticesHigh);
      meshLow = BuildMesh(3, out verticesLow);
      // isHighDetail starts false, so setting it to true runs the setter and makes the high mesh
      // active.
      IsHighDetail = true;
      Layout();
    }
  }

  public void SetStageMode() {
    // Only disables this component's Update; the mesh is unchanged.
    enabled = false; // Turn this off when not in battle
  }

  public bool IsHighDetail {
    get { return this.isHighDetail; }
    set {
      if (this.isHighDetail != value) {
        this.isHighDetail = value;
        this.activeMesh = this.isHighDetail ? this.meshHigh : this.meshLow;
        this.activeVertices = this.isHighDetail ? this.verticesHigh : this.verticesLow;
        if (this.meshFilter != null) {
          this.meshFilter.mesh = this.isHighDetail ? this.meshHigh : this.meshLow;
        }
      }
    }
  }

  public void Layout() {
    if (this.activeMesh != null) {
      for (int i = 0; i < this.activeMesh.vertices.Length; ++i) {
        // Converts the local vertex to world space to find the ground under it.
        Vector3 p = xform.TransformPoint(this.activeMesh.vertices[i]);
        // Only y is changed: ground height minus the decal's own height, plus 0.2 so it sits just
        // above the terrain.
        activeVertices[i].y = BattleGlobals.Instance.Heightfield.GetElevation(p.x, p.z) - xform.position.y  + 0.2f;
      }
      this.activeMesh.vertices = this.activeVertices;
    }
  }

  private Mesh BuildMesh(int resolution, out Vector3[] verticesBuilt) {
    Mesh builtMesh = new Mesh();

    // Build quad verts
    Vector3[] vertices = new Vector3[resolution * resolution];
    Vector2[] uvs = new Vector2[resolution * resolution];
    Vector3[] normals = new Vector3[resolution * resolution];
    int i = 0;
    // Spacing in the unit square. Example: a resolution of 6 gives 0.2, so vertices run from −0.5
    // to 0.5 on x and z and uvs from 0 to 1.
    float inc = 1f / (resolution - 1);
    for (int z = 0; z < resolution; ++z) {
      for (int x = 0; x < resolution; ++x, ++i) {
        vertices[i].x = uvs[i].x = x * inc;
        vertices[i].z = uvs[i].y = z * inc;
        vertices[i].x -= 0.5f;
        vertices[i].z -= 0.5f;
        normals[i].x = normals[i].z = 0;
        normals[i].y = 1f;
      }
    }

    // Build index buffer for resolutionxresolution quad
    int[] triangles = new int[(resolution - 1) * (resolution - 1) * 2 * 3];
    // The index buffer holds (resolution−1)² quads × 2 triangles × 3 indices; a resolution of 6
    // gives 150.
    int indIndex = 0;
    int quadIndex = 0;
    for (int r = 0; r < resolution - 1; ++r) {
      // For the quad at row r and column c, quadIndex is r × resolution + c. Its two triangles are
      // (i+res+1, i+1, i) and (i+res, i+res+1, i).
      quadIndex = r * resolution;
      for (int c = 0; c < resolution - 1; ++c) {
        triangles[indIndex] = quadIndex + resolution + 1;
        triangles[indIndex + 1] = quadIndex + 1;
        triangles[indIndex + 2] = quadIndex;
        triangles[indIndex + 3] = quadIndex + resolution;
        triangles[indIndex + 4] = quadIndex + resolution + 1;
        triangles[indIndex + 5] = quadIndex;
        ++quadIndex;
        indIndex += 6;
      }
    }

    builtMesh.vertices = vertices;
    builtMesh.normals = normals;
    builtMesh.uv = uvs;
    builtMesh.triangles = triangles;

    verticesBuilt = vertices;
    return builtMesh;
  }
}
