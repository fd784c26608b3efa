using UnityEngine;

public class DelayedActivator : MonoBehaviour {
	public float delayTime;

	// Update is called once per frame
	void Update () {
		// delayTime is compared with absolute time since startup, not time since this object
		// spawned, and Update only runs while the object is already active.
		if( Time.time >= delayTime ) { 
			gameObject.SetActive(true);
		}
	}
}
