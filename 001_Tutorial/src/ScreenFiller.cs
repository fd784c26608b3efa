/*
 * Stretches this object's GUITexture to the full screen, centred on its position.
 */
using UnityEngine;

public class ScreenFiller : MonoBehaviour
{
	void Awake()
	{
		guiTexture.pixelInset = new Rect(-Screen.width * 0.5f,
		                                 -Screen.height * 0.5f,
		                                 Screen.width,
		                                 Screen.height);
	}
}
