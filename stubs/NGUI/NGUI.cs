// Stand-in for the NGUI plug-in: widgets that hold their values, and UICamera, through which the start program taps an object.
using System.Collections.Generic;
using UnityEngine;

public class UIRect : MonoBehaviour {
	float rectAlpha = 1;
	public virtual float alpha { get { return rectAlpha; } set { rectAlpha = value; } }
}

public class UIWidget : UIRect {
	public Color color { get; set; } = Color.white;
	public Material material { get; set; }
	public override float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
}

public class UILabel : UIWidget {
	public string text { get; set; } = "";
}

public class UIBasicSprite : UIWidget {
	public float fillAmount { get; set; } = 1;
}

public class UISprite : UIBasicSprite {
	public string spriteName { get; set; }
}

public class UIAnchor : MonoBehaviour {
	public bool runOnlyOnce = true;
}

public class UIRoot : MonoBehaviour {
	public int manualHeight = 720;
}

public class UIPanel : MonoBehaviour { }

// Layout only: nothing is drawn, so positions are left as they are.
public class UIGrid : MonoBehaviour {
	public void Reposition() { }
}

public class UIScrollView : MonoBehaviour {
	public void ResetPosition() { }
}

public class UIToggle : MonoBehaviour {
	public bool value { get; set; }
	// Toggles of one group (not 0) act as radio buttons: a click ticks this one and clears the rest.
	public int group;
	void OnClick() {
		if (!enabled) return;
		if (group == 0) { value = !value; return; }
		foreach (UIToggle other in Object.FindObjectsOfType(typeof(UIToggle))) if (other.group == group) other.value = false;
		value = true;
	}
}

public class UIInput : MonoBehaviour {
	public string value { get; set; } = "";
}

public class UIProgressBar : MonoBehaviour {
	float barValue;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public float value {
		get { return barValue; }
		set {
			value = Mathf.Clamp(value, 0, 1);
			if (barValue == value) return;
			barValue = value;
			foreach (EventDelegate d in onChange.ToArray()) d.callback();
		}
	}
}

public class UISlider : UIProgressBar { }

public class EventDelegate {
	public delegate void Callback();
	internal Callback callback;
	public static EventDelegate Add(List<EventDelegate> list, Callback callback) {
		EventDelegate d = new EventDelegate { callback = callback };
		list.Add(d);
		return d;
	}
}

// The start program's way in: delivers the messages NGUI's camera sends to a touched object with an enabled collider.
public static class UICamera {
	static bool Touchable(GameObject go) {
		Collider c = go == null ? null : go.GetComponent<Collider>();
		return go != null && go.activeInHierarchy && (c == null || c.enabled);
	}
	public static bool Press(GameObject go, bool isDown) {
		if (!Touchable(go)) return false;
		go.SendMessage("OnPress", isDown, SendMessageOptions.DontRequireReceiver);
		return true;
	}
	public static bool Tap(GameObject go) {
		if (!Press(go, true)) return false;
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		return true;
	}
	public static bool DoubleTap(GameObject go) {
		if (!Tap(go)) return false;
		Tap(go);
		go.SendMessage("OnDoubleClick", SendMessageOptions.DontRequireReceiver);
		return true;
	}
}
