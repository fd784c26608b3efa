using UnityEngine;

/// <summary>
/// Hides its object delay seconds after each enable.
/// </summary>
public class TimedDisabler : MonoBehaviour {

  public float delay;

  private float startTime;

	// Use this for initialization
	void Start () {
    this.startTime = Time.time;
	}

  void OnEnable() {
    this.startTime = Time.time;
  }

	// Update is called once per frame
	void Update () {
    if (Time.time - this.startTime >= delay) {
      gameObject.SetActive(false);
    }
	}
}
