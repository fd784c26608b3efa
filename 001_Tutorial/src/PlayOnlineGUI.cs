/*
 * Turns off the IMGUI layout pass in Awake; its Update does nothing.
 */
using UnityEngine;

public class PlayOnlineGUI : MonoBehaviour {

	void Awake ()
	{
		useGUILayout = false;
	}
	
	void Update () {
	}
}
