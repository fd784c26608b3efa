/*
 * Floating text label. Announce shows it over a world point only when that point is on screen.
 * Update then eases it 0.1 units right and up until it reaches the target height, where it hides
 * itself and IsFinished turns true. It needs Camera.main and the GUI camera held by BattleGlobals.
 */
using UnityEngine;

[RequireComponent (typeof(UILabel))]
public class Announcement : MonoBehaviour {

    private UILabel label;
    private Vector3 destinationPos;

    /// <summary>
    /// SmoothDamp velocities carried from frame to frame; Announce does not reset them between
    /// announcements.
    /// </summary>
    float velocityX = 0f;
    float velocityY = 0f;
    public void Announce(string announcementText, Vector3 worldPos)
    {
        if(label == null)
        {
            label = GetComponent<UILabel>();
        }

        Vector3 pos = Camera.main.WorldToViewportPoint(worldPos);
        // z > 0 means the point is in front of the camera, and x and y in [0,1] mean it lies
        // inside the viewport; off-screen points leave the label as it was.
        if(pos.z > 0f && 
            pos.x >= 0f && pos.x <= 1f &&
            pos.y >= 0f && pos.y <= 1f)
        {

            // The same viewport coordinates go through the GUI camera, which places the label over
            // the world point in GUI space.
            Vector3 newPos = BattleGlobals.Instance.BattleGUI.nguiCamera.ViewportToWorldPoint(pos);
            newPos.z = 0.1f;
            label.enabled = true;
            label.text = announcementText;
            transform.position = newPos;
            destinationPos = new Vector3(transform.position.x + 0.1f,
                                         transform.position.y + 0.1f,
                                         transform.position.z);
        }
    }

    void Start()
    {
        if(label == null)
        {
            label = GetComponent<UILabel>();
        }
    }

    void Update()
    {
        if(label.enabled)
        {
            Vector3 pos = transform.position;
            pos.x = Mathf.SmoothDamp(pos.x, destinationPos.x, ref velocityX, 0.5f);
            // A 1.5 s smooth time on y against 0.5 s on x makes the label slide sideways quickly
            // and rise slowly.
            pos.y = Mathf.SmoothDamp(pos.y, destinationPos.y, ref velocityY, 1.5f);
			
			transform.position = pos;
			
			// Only the vertical distance ends the animation; the label hides once it is within
			// 0.001 of the target height.
			if(Mathf.Abs(destinationPos.y - transform.position.y) < 0.001f)
			{
				label.enabled = false;
			}
        }
    }

    public bool IsFinished
    {
        get
        {
            return !label.enabled;
        }
    }
}
