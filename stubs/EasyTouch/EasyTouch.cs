// Stand-in for the EasyTouch plug-in: the number of touches, with a held mouse button counting as one.
using UnityEngine;

public class EasyTouch : MonoBehaviour {
	public static int GetTouchCount() { return Input.touchCount > 0 ? Input.touchCount : Input.GetMouseButton(0) ? 1 : 0; }
}
