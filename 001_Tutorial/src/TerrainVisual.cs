using UnityEngine;

public class TerrainVisual : MonoBehaviour {

  public Heightfield heightfield;
  public GameObject emptyMeshPrefab;
  public Material[] terrainMaterials;
  public float detailRepeatScale;  
  public int numQuadsPerRow;

	// Use this for initialization
	void Start () {
    
    // Splits a unit square into numQuadsPerRow by numQuadsPerRow tiles, one material each, going
    // row by row from z 0.5 down. The bounds stop half a tile short, so rounding in the sums
    // adds no extra row or column.
    float size = 1f / (float)numQuadsPerRow;
    int matNum = 0;
    for(float z = 0.5f; z > -0.5f + size / 2f; z -= size) {
      for (float x = -0.5f; x < 0.5f - size / 2f; x += size) {
        // terrainMaterials needs one entry per tile, numQuadsPerRow squared in all.
        AttachPlaneMesh(size, x, z, matNum++);
      }
    }

    // apply global tranforms
    transform.localScale = new Vector3(heightfield.Width, 1, heightfield.Length);
    transform.position =  new Vector3(heightfield.Width / 2f, 0, heightfield.Length / 2f);
    transform.eulerAngles = new Vector3(-45, 0, 0);    
	}
	
	// Update is called once per frame
	void Update () {
	
	}

  private void AttachPlaneMesh(float size, float x, float z, int index) {
    GameObject go = (GameObject)GameObject.Instantiate(emptyMeshPrefab, gameObject.transform.position, Quaternion.identity);
    go.transform.parent = gameObject.transform;
    
    Mesh mesh = new Mesh();
    mesh.name = transform.gameObject.name + "TerrainPlane" + index;

    // build vertex positions
    Vector3[] verts = new Vector3[4];
    verts[3].x = x; verts[3].y = 0; verts[3].z = z;
    verts[2].x = x + size; verts[2].y = 0; verts[2].z = z;
    verts[1].x = x + size; verts[1].y = 0; verts[1].z = z - size;
    verts[0].x = x; verts[0].y = 0; verts[0].z = z - size;
    mesh.vertices = verts;

    // build normals
    Vector3[] normals = new Vector3[4];
    normals[0].x = 0; normals[0].y = 1; normals[0].z = 0;
    normals[1].x = 0; normals[1].y = 1; normals[1].z = 0;
    normals[2].x = 0; normals[2].y = 1; normals[2].z = 0;
    normals[3].x = 0; normals[3].y = 1; normals[3].z = 0;
    mesh.normals = normals;

    // build initial uvs
    Vector2[] uvs = new Vector2[4];
    // The detail texture repeats detailRepeatScale times per tile, while uv2 covers each tile once
    // for the mask.
    uvs[3].x = 0; uvs[3].y = detailRepeatScale;
    uvs[2].x = detailRepeatScale; uvs[2].y = detailRepeatScale;
    uvs[1].x = detailRepeatScale; uvs[1].y = 0;
    uvs[0].x = 0; uvs[0].y = 0;

    // build uv2 (diffuse mask)
    Vector2[] uv2s = new Vector2[4];
    uv2s[3].x = 0; uv2s[3].y = 1;
    uv2s[2].x = 1; uv2s[2].y = 1;
    uv2s[1].x = 1; uv2s[1].y = 0;
    uv2s[0].x = 0; uv2s[0].y = 0;

    mesh.uv = uvs;
    mesh.uv2 = uv2s;

    // build triangles
    int[] tris = new int[6];
    // Corner order 0 to 3 goes counter-clockwise from the near-left corner when seen from above.
    tris[0] = 2;
    tris[1] = 1;
    tris[2] = 0;
    tris[3] = 0;
    tris[4] = 3;
    tris[5] = 2;
    mesh.triangles = tris;

    go.GetComponent<MeshFilter>().mesh = mesh;
    go.GetComponent<MeshRenderer>().material = terrainMaterials[index];
  }
}
