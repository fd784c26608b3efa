/*
 * Provides an on-screen target marker for an element. During the orders or realtime phase,
 * pressing on the marker starts a drag, and each dragged frame casts a camera ray through the
 * touch or mouse point. Each cast sets the element's ordered target to a game object or to a world
 * point. A static flag records whether any marker is being dragged. After each enable, the first
 * Update re-emplaces the marker from its own position if the element's ordered target position
 * differs from the one this marker last wrote.
 */
using UnityEngine;

public class TargetPlacement : MonoBehaviour {

  public Transform xform;

  private Element element;
  private bool isDragging;
  private Vector3 touchTerrainHitPoint;

  /// <summary>
  /// Shared by all markers; releasing input or disabling any marker clears it.
  /// </summary>
  private static bool isAnyDragging;
  private bool isEmplaced;
  private Vector3 previousTargetPos;
  /// <summary>
  /// The point this marker last wrote to OrderedTargetPos; it is zero when the marker set an object
  /// or nothing.
  /// </summary>
  private Vector3 adjustedOrderedTargetPos;

	// Use this for initialization
	void Awake () {
    xform = transform;
  }

  public static bool IsAnyDragging { get { return isAnyDragging; } }

  void OnDisable() {
    // Disabling ends any drag and forces a fresh emplace check on the next enable.
    isAnyDragging = false;
    this.isEmplaced = false;
  }
	
  public Element Element {
    get { return this.element; }
    set {
      this.element = value;
    }
  }

  /// <summary>
  /// A single static hit record reused by every raycast of every marker.
  /// </summary>
  static RaycastHit hitInfo = new RaycastHit();
  private void Emplace(Vector3 screenPos) {
    Ray ray = Camera.main.ScreenPointToRay(screenPos);
    Vector3 target = Vector3.zero;
    GameObject top = null;
    // Each later check replaces the result only when its hit is strictly nearer than the best so
    // far.
    float bestDist = float.MaxValue;

    // Check terrain
    float hf = BattleGlobals.Instance.Heightfield.RayTrace(ray, float.MaxValue, ref touchTerrainHitPoint);
    // A negative return means the heightfield ray missed; a hit point is raised by 0.5.
    if (hf >= 0) {
      top = null;
      target = touchTerrainHitPoint;
      target.y += 0.5f; // Add height for reduced oscillation effect
      bestDist = hf;
    }

    // Check element
    if (Physics.Raycast(ray, out hitInfo, 10000, 1 << 13) &&
        hitInfo.distance < bestDist) {
      // A hit on layer 13 makes that object the target.
      bestDist = hitInfo.distance;
      top = hitInfo.collider.gameObject;
    }

    // Check ocean
    if (Physics.Raycast(ray, out hitInfo, 10000, 1 << 25) &&
        hitInfo.distance < bestDist) {
      // An ocean hit becomes a point target and clears any object.
      bestDist = hitInfo.distance;
      top = null;
      target = hitInfo.point;
    }

    // Check dense terrain
    if (Physics.Raycast(ray, out hitInfo, 10000, 1 << 11) &&
        hitInfo.distance < bestDist) {
      // A hit on layer 11 targets its parent Element; if there is none, the object is cleared and
      // the earlier point, if any, is used.
      bestDist = hitInfo.distance;
      top = hitInfo.collider.gameObject;
      Element el = Utility.GetComponentInParents(top, typeof(Element)) as Element;
      if (el != null) {
        top = el.gameObject;
      } else {
        top = null;
      }
    }

    // An object wins. Otherwise a point whose x and z are both nonzero is used. A zero x or z
    // counts as no hit, because target starts at zero.
    if (top != null) {
      this.element.OrderedTarget = top;
      this.adjustedOrderedTargetPos = Vector3.zero;
    } else if (target.x != 0 && target.z != 0) {
      // Reads the value back so the stored point matches what the element holds.
      this.element.OrderedTargetPos = target;
      this.adjustedOrderedTargetPos = this.element.OrderedTargetPos;
    } else {
      this.adjustedOrderedTargetPos = Vector3.zero;
    }
  }

  // Use this for initialization
  void Start () {
  }
	
	// Update is called once per frame
	void Update () {
    if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders ||
        BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime) {

      // Orders might have changed
      if (!this.isEmplaced) {
        if (!Utility.AreEqual3D(this.element.OrderedTargetPos, this.adjustedOrderedTargetPos)) {
          // The marker's position is scaled by the screen size, so its x and y are treated as
          // fractions of the screen.
          this.Emplace(new Vector3(this.xform.position.x * Screen.width, this.xform.position.y * Screen.height, 0));
        }
        this.isEmplaced = true;
      }

      // Check touch moves
      bool mouseDown = false;
      Vector3 mousePos = Vector3.zero;
      // On a device, exactly one touch counts as pressed, so a second finger ends the drag; in the
      // editor the left mouse button is used.
      if (!Application.isEditor) {
        if (Input.touchCount != 1) {
          mouseDown = false;
        } else {
          mouseDown = true;
          mousePos = Input.touches[0].position;
        }
      } else {
        if (!Input.GetMouseButton(0)) {
          mouseDown = false;
        } else {
          mouseDown = true;
          mousePos = Input.mousePosition;
        }
      }

      // Restrict placement once a single input event has happened
      if (!mouseDown) {
        // Releasing input ends the drag for this marker and clears the shared flag.
        isDragging = isAnyDragging = false;
      } else if (isDragging) {
        // While dragging, the target follows the input every frame.
        Emplace(mousePos);
      } else if (guiTexture.GetScreenRect().Contains(mousePos)) {
        // A new drag starts only if the press lands inside this marker's GUI texture rectangle; if
        // orders are locked, the GUI is notified instead.
        if (element.AreOrdersLocked) {
          BattleGlobals.Instance.BattleGUI.NotifyDisabledAction();
        } else {
          isDragging = isAnyDragging = true;
        }
      }
    }
	}
}
