using UnityEngine;

/// <summary>
/// Fades a UILabel's alpha from minAlpha up to maxAlpha, holds it, then fades back down. Without a
/// UILabel on this object it does nothing.
/// </summary>
public class Fader : MonoBehaviour
{
	/// <summary>
	/// How fast we move from minAlpha to maxAlpha, and back from maxAlpha to minAlpha.
	/// </summary>
	public float fadeDuration = 1f;


	/// <summary>
	/// How long we should remain at our maxAlpha.
	/// </summary>
	public float holdDuration = 1f;


	/// <summary>
	/// Our maximum alpha.
	/// </summary>
	public float maxAlpha = 1f;


	/// <summary>
	/// Our minimum alpha.
	/// </summary>
	public float minAlpha;


	/// <summary>
	/// If <c>true</c>, this object will disable itself after completing a fader sequence.
	/// </summary>
	public bool deactivateAtComplete = true;


	/// <summary>
	/// Used by SmoothDamp, etc. to control our fading speed.
	/// </summary>
	float alphaVel = 0f;


	/// <summary>
	/// May some day make sense.
	/// </summary>
	enum FadeState
	{
		In,
		Hold,
		Out,
		Finished
	};


	/// <summary>
	/// Internal State Machine state for our Fader.
	/// </summary>
	FadeState state;


	/// <summary>
	/// When a state started.
	/// </summary>
	float stateStartTime;
	

	/// <summary>
	/// Our current color. It is swapped into affectedGuiLabel's color.
	/// </summary>
	Color currentColor;


	/// <summary>
	/// The (possibly null) label that we're affecting.
	/// </summary>
	UILabel affectedGuiLabel;


	/// <summary>
	/// Will be called by the Unity Engine when this component is attached (is enabled).
	/// </summary>
	void OnEnable ()
	{
		// OnEnable runs before Start, so Start repeats the same reset.
		Init ();
	}


	/// <summary>
	/// Will be called by the Unity Engine on the first frame that this object's Update is in effect.
	/// </summary>
	void Start ()
	{
		Init ();
	}


	/// <summary>
	/// Called by the Unity Engine every frame.
	/// </summary>
	void Update ()
	{
		if (affectedGuiLabel != null) {
			if (state == FadeState.In) {
				// SmoothDamp only approaches its target, so the 0.05 margin snaps alpha to the
				// target to end the fade. fadeDuration is a smoothing time, not an exact length.
				currentColor.a = Mathf.SmoothDamp (currentColor.a, maxAlpha, ref alphaVel, fadeDuration);
				if (currentColor.a >= maxAlpha - 0.05f) {
					currentColor.a = maxAlpha;
					stateStartTime = Time.time;
					state = FadeState.Hold;
				}
			} else if (state == FadeState.Hold) {
				if (Time.time - stateStartTime >= holdDuration) {
					state = FadeState.Out;
				}
			} else if (state == FadeState.Out) {
				currentColor.a = Mathf.SmoothDamp (currentColor.a, minAlpha, ref alphaVel, fadeDuration);
				if (currentColor.a <= minAlpha + 0.05f) {
					currentColor.a = minAlpha;
					state = FadeState.Finished;
					
					if (deactivateAtComplete) {
						// When this object is reactivated, OnEnable calls Init and the fade
						// restarts from minAlpha.
						gameObject.SetActive (false);
					} else {
						// When looping, Finished lasts only for this line, and the fade goes
						// straight back to In.
						state = FadeState.In;
					}
				}
			}

			affectedGuiLabel.color = currentColor;
		}
	}


	/// <summary>
	/// Force us to go back to the starting state.
	/// </summary>
	public void Reset ()
	{
		Init ();
	}


	/// <summary>
	/// Initialize us.
	/// </summary>
	void Init ()
	{
		affectedGuiLabel = GetComponent<UILabel> ();
		if (affectedGuiLabel != null) {
			currentColor = affectedGuiLabel.color;
			// Keeps the label's RGB and starts it at minAlpha.
			currentColor.a = minAlpha;
			affectedGuiLabel.color = currentColor;
			state = FadeState.In;
		}
	}
}
