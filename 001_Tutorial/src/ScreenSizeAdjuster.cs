/*
 * Scales a GUITexture laid out for a 1024×768 screen to the real screen, then removes itself.
 */
using UnityEngine;

public class ScreenSizeAdjuster : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances. The negative starting value marks it as not yet computed, so the
	/// ratio is worked out only once.
	/// </summary>
	private static float adjustmentFactor = -1.0f;

	void Awake()
	{
	}

	void Start()
	{
		if (adjustmentFactor < -0.1f)
		{
			float xratio = (float)Screen.width / 1024.0f;
			float yratio = (float)Screen.height / 768.0f;
			// The larger ratio is used. For example, 2048×1536 gives 2, and 1280×720 gives
			// max(1.25, 0.9375) = 1.25.
			adjustmentFactor = Mathf.Max(xratio, yratio);
		}

		if (guiTexture != null)
		{
			guiTexture.pixelInset = new Rect(guiTexture.pixelInset.xMin * adjustmentFactor,
			                                 guiTexture.pixelInset.yMin * adjustmentFactor,
			                                 guiTexture.pixelInset.width * adjustmentFactor,
			                                 guiTexture.pixelInset.height * adjustmentFactor);
		}

		// Removes only this component, so the scaling runs once per object.
		Destroy(this);
	}
}
