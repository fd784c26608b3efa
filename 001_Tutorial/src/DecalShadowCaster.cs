/*
 * At the quality level named "Simple", draws the object's shadow as a terrain decal created from a
 * prefab, which follows the object while its renderer is visible. The decal is moved, rotated and
 * laid out again only when its detail level, the object's x or z position, or its yaw changes. At
 * any other quality level, Update disables the component. The decal object is destroyed along with
 * this one.
 */
using UnityEngine;

public class DecalShadowCaster : MonoBehaviour
{
    public GameObject shadowTerrainDecalPrefab;
    public Renderer castingRenderer;

    private TerrainDecal shadowTerrainDecal;
    private Transform xform;
    private Vector3 decalAngles = new Vector3();
    private Vector3 lastCalculatedPos = new Vector3();
    private Vector3 lastCalculatedEulers = new Vector3();

	void Awake() {
        xform = transform;

        // The decal is only created if the quality level is Simple at Awake.
        if (QualitySettings.names[QualitySettings.GetQualityLevel()] == "Simple")
        {
            if (shadowTerrainDecalPrefab != null && shadowTerrainDecal == null)
            {
                shadowTerrainDecal = ((GameObject)Instantiate(shadowTerrainDecalPrefab)).GetComponent<TerrainDecal>();
            }
        }
	}

    void Start()
    {
    }

    void OnDestroy()
    {
        if (shadowTerrainDecal != null)
        {
            Destroy(shadowTerrainDecal.gameObject);
        }
    }

    void Update()
    {
        if (QualitySettings.names[QualitySettings.GetQualityLevel()] != "Simple")
        {
            enabled = false;
        }
        else
        {
            if (castingRenderer.isVisible && shadowTerrainDecal != null)
            {
                shadowTerrainDecal.gameObject.SetActive(true);

                Vector3 vecToCamera = xform.position - Camera.main.transform.position;
                bool oldHighDetail = shadowTerrainDecal.IsHighDetail;
                // 3600 is 60 squared, so the decal is high detail within 60 units of the main
                // camera.
                shadowTerrainDecal.IsHighDetail = vecToCamera.sqrMagnitude <= 3600.0f;

                // Exact float comparisons mean any horizontal move or turn triggers a new layout;
                // height changes alone do not.
                if (oldHighDetail != shadowTerrainDecal.IsHighDetail || xform.position.x != lastCalculatedPos.x || xform.position.z != lastCalculatedPos.z || xform.eulerAngles.y != lastCalculatedEulers.y)
                {
                    // The decal sits 2 units along +x and -z from the object.
                    shadowTerrainDecal.xform.position = new Vector3(xform.position.x + 2.0f, xform.position.y, xform.position.z - 2.0f);
                    Vector3 flatForward = xform.forward;
                    flatForward.y = 0.0f;
                    flatForward = flatForward.normalized;
                    float groundAngleDegrees = OrientableItem.GetAbsoluteGroundAngleDegrees(flatForward);
                    decalAngles.y = -groundAngleDegrees;
                    shadowTerrainDecal.xform.eulerAngles = decalAngles;
                    // Cached after each layout so unchanged frames skip the work.
                    lastCalculatedPos = xform.position;
                    lastCalculatedEulers = xform.eulerAngles;
                    shadowTerrainDecal.Layout();
                }
            }
            else if (shadowTerrainDecal != null)
            {
                shadowTerrainDecal.gameObject.SetActive(false);
            }
        }
    }
}
