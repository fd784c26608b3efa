using UnityEngine;

/// <summary>
/// Holds inspector settings and a row-selected event; the only behaviour here is the error logged
/// on wake.
/// </summary>
public class ScrollableList : MonoBehaviour {

	// This is the prefab with NGUI controls attached we use to populate the
	// rows in the scrollable list.
	public GameObject itemPrefab;
	
	// This is the camera we use to calculate mouse ray for clicking on the rows.
	public Camera scrollCamera;
	
	// Set by the level designer to tell us how many rows we see at a time in the game.
	public int numVisible;
	
	// Set by the level designer to tell us if we need a blank row at the top to
	// accommodate a header area (i.e. the camera is not right on top of the list).
	public bool leaveHeaderRowSpace;
	
	// Color selection
	public Color selectedColor = Color.blue;
	public Color unselectedColor = Color.white;
	
	// Event that we get when a user selects a row.
#region ItemSelectedHandler
	public delegate void ItemSelectedHandler(string item);
	public event ItemSelectedHandler OnItemSelected;
#endregion
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake() {
		// Logs as an error whenever this component wakes, so any scene object still carrying it
		// shows up in the console by name.
		Debug.LogError("ScrollableList in use on " + gameObject.name);
	}
}
