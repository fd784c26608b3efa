using UnityEngine;

/// <summary>
/// This is a utility-script to allow quick camera swiping.
/// </summary>
public class SimpleCameraSwiper : MonoBehaviour {
	private Vector2 touchAnchor;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetMouseButton(0)) { 
			// An x of zero means the press has not been anchored yet. The anchor is reset on
			// release, so the first pressed frame never rotates.
			if (touchAnchor.x == 0f) {
				touchAnchor = Input.mousePosition;
			}
	
		
			float swipeX = Input.mousePosition.x - touchAnchor.x;
		
			// The camera turns by the horizontal pointer movement since the last frame, scaled by
			// frame time.
			camera.transform.Rotate (Vector3.up, swipeX * Time.deltaTime * 0.25f);
			touchAnchor = Input.mousePosition;
		} else {
			touchAnchor.x = 0f;
		}
	}
}
