/*
 * When the yes button is tapped, starts the tutorial scenario through the splash screen globals.
 */
using UnityEngine;

public class PlayTutorialGUI : MonoBehaviour 
{
	public UIButtonAdapter yesButton ;
	void Start () {
		yesButton.OnButtonTapped += delegate() {
			SplashGUIGlobals.Instance.PlayTutorialScenario();
		};
	}
}
