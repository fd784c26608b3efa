/*
 * Hides its renderer at start. Outside playback it is always visible; during playback it appears
 * once playback time reaches birthTime.
 */
using UnityEngine;

public class TimedVisibility : MonoBehaviour {

  public float birthTime;

  private bool isVisible;

	// Use this for initialization
	void Start () {
    this.isVisible = renderer.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
    if (BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Playback) {
      IsVisible = true;
    } else {
      IsVisible = this.birthTime <= BattleGlobals.Instance.PlaybackTimeTotal;
    }
	}

  public bool IsVisible {
    get { return this.isVisible; }
    set {
      if (this.isVisible != value) {
        this.isVisible = value;
        renderer.enabled = value;
      }
    }
  }
}
