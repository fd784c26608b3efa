using UnityEngine;

// Very minimal component to cache the transform.
public class BuildingEntry : MonoBehaviour {

	public Transform xform;
	
	private void Awake() {
		// Overwrites any inspector-set value; other scripts' Start sees it set.
		xform = transform;
	}
}
