using UnityEngine;
using CombatMissionCommon;

public class SoloGUI : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // Runs every frame while the Solo page is current, so any player list, online game id,
        // connection type or replay file set elsewhere is wiped again until another page becomes
        // current.
        if (SplashGUIGlobals.Instance.CurrentPage == SplashGUIGlobals.Page.Solo)
        {
            Globals.Instance.ClearPlayers();
            Globals.Instance.GameOnlineId = 0;
            Globals.Instance.ConnectionType = ConnectionType.None;
            Globals.Instance.ReplayFilename = null;
        }
	}
}
