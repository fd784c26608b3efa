/*
 * Connects the settings page's defaults button and its turn-based/real-time toggles to the global
 * preferences. The toggles show the stored preference again every frame while the settings page is
 * fully shown. The defaults button sets visual quality 0 and real time, and the toggles pick this
 * up through that per-frame refresh.
 */
using UnityEngine;

public class SettingsGUI : MonoBehaviour {
	public UIButtonAdapter defaultsButton;
	public UIToggle turnBasedCheckbox;
	public UIToggle realTimeCheckbox;
	
	private void Start() {
		defaultsButton.OnButtonTapped += () => {
            Globals.Instance.VisualQuality = 0;
            Globals.Instance.PrefersRealtime = true;
		};
		
		turnBasedCheckbox.GetComponent<UIButtonAdapter>().OnButtonTapped += () => {
			Globals.Instance.PrefersRealtime = false;
			this.UpdateTimeStates();
		};
		
		realTimeCheckbox.GetComponent<UIButtonAdapter>().OnButtonTapped += () => {
			Globals.Instance.PrefersRealtime = true;
			this.UpdateTimeStates();
		};
	}
	
	private void UpdateTimeStates() {
		// Keeps exactly one of the two toggles on, matching PrefersRealtime.
		this.turnBasedCheckbox.value = !Globals.Instance.PrefersRealtime;
		this.realTimeCheckbox.value = Globals.Instance.PrefersRealtime;
	}
	
	private void Update() {
		if (SplashGUIGlobals.Instance.CurrentPage == SplashGUIGlobals.Page.Settings
		    && !SplashGUIGlobals.Instance.IsTransitioning) {
			this.UpdateTimeStates();
		}
	}
}
