using UnityEngine;

/// <summary>
/// Billboard animation requires a control sheet texture with a specific look and a specifically defined mesh
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class BillboardAnimation : MonoBehaviour
{
    /// <summary>
    /// The behavior state that will be animated when our container is engaged in that state
    /// </summary>
    public BehaviorStateSnapshot.BehaviorState behaviorState;

    /// <summary>
    /// Frames per second for this animation to advance
    /// </summary>
    public float framesPerSecond = 4f;

    /// <summary>
    /// The controlsheet material to use for this animation
    /// </summary>
    public Material material;

    /// <summary>
    /// If this animation is clamped to not hit the first frame based on syncing
    /// </summary>
    public bool clampToEnd = false;

    /// <summary>
    /// The sheet is an 8 by 8 grid: eight frames across and eight facings down, each cell 0.125
    /// wide and high.
    /// </summary>
    private static readonly Vector2 textureFrameSize = new Vector2(0.125f, 0.125f);
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    private Vector2 textureOffset;
    private OrientableItem orientableItem;
    private int currentFrame = 0;
    private float previousFrameAdvanceTime = 0;
    private float frameTime = 0;
    /// <summary>
    /// Reused every frame so no new array is made.
    /// </summary>
    Vector2[] uvs = new Vector2[4];

    /// <summary>
    /// Setup
    /// </summary>
    void Start()
    {
        meshFilter = gameObject.GetComponent<MeshFilter>();
        meshRenderer = gameObject.GetComponent<MeshRenderer>();
        // Update reads the facing from the nearest OrientableItem above this object.
        orientableItem = (OrientableItem)Utility.GetComponentInParents(this.gameObject, typeof(OrientableItem));
        previousFrameAdvanceTime = Time.time;
        // Seconds per frame, for example 0.25 at 4 frames per second.
        frameTime = 1 / framesPerSecond;
    }

    /// <summary>
    /// Resets the animation
    /// </summary>
    /// <param name="animationTime">When the animation should be started at</param>
    public void Reset(float animationTime)
    {
        // Wraps to 0-7. For example, animationTime 2.5 at 4 fps gives frame 10, which wraps to 2.
        currentFrame = ((int) (animationTime * framesPerSecond)) % 8;
        // For clamped animations, this holds the last frame once a full eight-frame cycle has
        // passed, which is 2 seconds at 4 fps.
        if ((clampToEnd) && (animationTime >= frameTime * 8)) { currentFrame = 7; }
        previousFrameAdvanceTime = Time.time;
        // Only draws now once Start has fetched the components; before that, only the frame is
        // set.
        if(null != meshRenderer && null != material && null != renderer && null != meshFilter) Update();
    }

    /// <summary>
    /// Do the animating
    /// </summary>
    void Update()
    {
        if (meshRenderer.sharedMaterial != material)
        {
            meshRenderer.sharedMaterial = material;
        }

        // Advance animation frame
        if (previousFrameAdvanceTime + frameTime <= Time.time)
        {
            if (++currentFrame == 8)
            {
                if (clampToEnd) { currentFrame = 7; }
                else { currentFrame = 0; }
            }
            previousFrameAdvanceTime = Time.time;
        }

        // The frame counter keeps advancing off screen; only the UV update is skipped.
        if (renderer.isVisible)
        {
            if (meshFilter.mesh.vertices.Length == 4)
            {
                FixedFacing facing = orientableItem.FixedFacing;

                // One row per facing from y 0: Down, DownLeft, Left, UpLeft, Up, UpRight, Right,
                // DownRight. Any other facing keeps the previous row.
                if (facing == FixedFacing.Up) { textureOffset.y = 0.5f; }
                else if (facing == FixedFacing.UpRight) { textureOffset.y = 0.625f; }
                else if (facing == FixedFacing.Right) { textureOffset.y = 0.75f; }
                else if (facing == FixedFacing.DownRight) { textureOffset.y = 0.875f; }
                else if (facing == FixedFacing.Down) { textureOffset.y = 0f; }
                else if (facing == FixedFacing.DownLeft) { textureOffset.y = 0.125f; }
                else if (facing == FixedFacing.Left) { textureOffset.y = 0.25f; }
                else if (facing == FixedFacing.UpLeft) { textureOffset.y = 0.375f; }

                // For example, frame 3 gives x 0.375.
                textureOffset.x = currentFrame * textureFrameSize.x;

                // Corner order is top-right, top-left, bottom-left, bottom-right and must match
                // the quad's vertex order.
                uvs[0].x = textureOffset.x + textureFrameSize.x;
                uvs[0].y = textureOffset.y + textureFrameSize.y;

                uvs[1].x = textureOffset.x;
                uvs[1].y = textureOffset.y + textureFrameSize.y;

                uvs[2].x = textureOffset.x;
                uvs[2].y = textureOffset.y;

                uvs[3].x = textureOffset.x + textureFrameSize.x;
                uvs[3].y = textureOffset.y;

                meshFilter.mesh.uv = uvs;
            }
        }
    }
}
