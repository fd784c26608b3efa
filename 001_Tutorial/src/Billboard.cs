using UnityEngine;

/// <summary>
/// Billboards have a quad/plane mesh that attempts to face the game camera
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class Billboard : MonoBehaviour
{
    /// <summary>
    /// Specify false to create a mesh to go in the MeshFilter (useful at design time)
    /// </summary>
    public bool useDesignedMesh;

    /// <summary>
    /// Specify whether this billboard object will move itself to be in the camera's viewing frustum
    /// </summary>
    public bool centerInView;

    /// <summary>
    /// Specify whether this billboard object will resize itself to fit the screen
    /// </summary>
    public bool sizeToScreen;

    /// <summary>
    /// The distance from the camera that the billboard will always place itself when centerInView is specified
    /// </summary>
    public float centeredDistanceFromCamera;

    /// <summary>
    /// The transform cache
    /// </summary>
    public Transform xform;

    /// <summary>
    /// The camera that will be used for facing
    /// </summary>
    public Camera cameraToFace;

    private MeshFilter meshFilter;

    private void Awake()
    {
        // Set in Awake so it is ready before any Start or Update, replacing whatever was assigned
        // in the inspector.
        xform = transform;
    }

    /// <summary>
    /// Setup
    /// </summary>
    public void Start()
    {
        if (null == cameraToFace)
        {
            // Used when no camera is assigned in the inspector.
            cameraToFace = Camera.main;
        }

        if (sizeToScreen)
        {
            // Sizing to the screen always turns centering on, whatever the inspector says.
            centerInView = true;
        }

        if (!useDesignedMesh)
        {
            // The generated plane uses the sizeToScreen and distance values as they are at Start.
            PlaneBuilder.AttachPlaneMesh(gameObject, sizeToScreen, centeredDistanceFromCamera);
        }
    }

    /// <summary>
    /// Do the facing and centering
    /// </summary>
    public void Update()
    {
        if (sizeToScreen)
        {
            // Fetched lazily because only the screen-fitting path needs it.
            if (null == meshFilter)
            {
                meshFilter = GetComponent<MeshFilter>();
            }

            PlaneBuilder.FitPlaneToScreen (meshFilter, centeredDistanceFromCamera, -cameraToFace.transform.forward);
        }
        else
        {
            // Points the object's forward axis at the camera and keeps world up, so the card stays
            // upright.
            xform.LookAt(cameraToFace.transform, Vector3.up);

            if (centerInView)
            {
                // For example, a distance of 10 places the card 10 units ahead of the camera every
                // frame.
                xform.position = cameraToFace.transform.position + (cameraToFace.transform.forward * centeredDistanceFromCamera);
            }
        }
    }
}
