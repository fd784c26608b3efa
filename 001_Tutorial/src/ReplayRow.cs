/*
 * View for one row of the replay list. Its text properties write straight to four labels, and only
 * Where reads back, giving the scenario name used when viewing. Replay carries the entry for the
 * buttons, and IsSelected recolors all four labels to mark the choice.
 */
using UnityEngine;

public class ReplayRow : MonoBehaviour {
    public UILabel whenText;
    public UILabel whereText;
    public UILabel whoText;
    public UILabel statusText;

    public ReplayGUI ReplayGUIContainer {
        get;
        set;
    }

    public PlaybackManager.Replay Replay {
        get;
        set;
    }

    private bool isSelected;
    private bool hasSetupFont;

    /// <summary>
    /// RGBA colors: selected rows are opaque yellow and unselected rows opaque white.
    /// </summary>
    private Color selectedColor = new Color(1, 1, 0, 1);
    private Color unselectedColor = new Color(1, 1, 1, 1);

    private void Start() {
    }

    public string When {
        set {
            whenText.text = value;
        }
    }

    public string Where {
        get {
            return whereText.text;
        }
        set {
            whereText.text = value;
        }
    }

    public string Who {
        set {
            whoText.text = value;
        }
    }

    public string Status {
        set {
            statusText.text = value;
        }
    }

    public bool IsSelected {
        get {
            return isSelected;
        }
        set {
            // The labels are recolored on every set, even when the value has not changed.
            isSelected = value;

            if(isSelected) {
                whenText.color = selectedColor;
                whereText.color = selectedColor;
                whoText.color = selectedColor;
                statusText.color = selectedColor;
            }
            else {
                whenText.color = unselectedColor;
                whereText.color = unselectedColor;
                whoText.color = unselectedColor;
                statusText.color = unselectedColor;
            }
        }
    }
}
