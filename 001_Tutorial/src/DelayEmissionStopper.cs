using UnityEngine;

public class DelayEmissionStopper : MonoBehaviour {
	public float timeToEmit;

	private float endTime;

	// Use this for initialization
	void Start () {
		// Emission stops timeToEmit seconds after start and is checked every frame after that.
		endTime = Time.time + timeToEmit;
	}

	// Update is called once per frame
	void Update () {
		if( Time.time >= endTime ) { 
			GetComponentInChildren<ParticleEmitter>().emit = false;
		}
	}
}
