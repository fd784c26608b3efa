using UnityEngine;

public class SelfDestruct : MonoBehaviour {
	
	public float seconds;
	private float deathTime;
	
	// Use this for initialization
	void Start () {
		// The deadline uses scaled game time, so the lifetime stretches when time is scaled down
		// and ends when it is paused.
		deathTime = Time.time + seconds;
	}
	
	// Update is called once per frame
	void Update () {
		if (Time.time >= deathTime) {
			Destroy(this.gameObject);
		}
	}
}
