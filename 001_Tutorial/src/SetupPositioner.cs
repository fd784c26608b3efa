/*
 * Lets the local player drag one of their own elements, together with its group, to a new spot
 * during the setup phase. A press reaches HandleTouch either from a mouse raycast against the
 * selection collider or from the selection icon's pressed event, and HandleTouch records the drag
 * anchor and the last valid position. While the button is held, Update moves the element with
 * Place and flags invalid spots through IsValidPosition. On release, or when a second touch
 * appears, Commit either initializes the new position or snaps the group back. The static
 * isAnyDragging flag is shared by every instance, so only one press at a time starts a drag.
 */
using UnityEngine;

/// <summary>
/// Controls element during/after placement phase. Handles element's
/// responsiveness to pressing, dragging, and releasing in placement phase (when not in players turn).
/// </summary>
public class SetupPositioner : MonoBehaviour {

	public bool IsLocked {
		get;
		set;
	}
	
	public Collider SelectionCollider {
		set {
			selectionCollider = value;
		}
	}
	public UISprite SelectionIcon {
		set {
			selectionIcon = value;
			selectionIconAdapter = selectionIcon.GetComponent<UIButtonAdapter>();
			
			// Each assignment adds this handler; OnDestroy removes it only from the adapter
			// assigned last.
			selectionIconAdapter.OnPressed += HandleIconPressed;
		}
	}
	
	public static bool IsAnyDragging {
		get {
			return isAnyDragging;
		}
	}
	
	public bool CanDrag {
		get;
		set;
	}
	
	#region private members 	
	
	private bool isDragging;
	private Collider selectionCollider;
	private UISprite selectionIcon;
	private UIButtonAdapter selectionIconAdapter;
	private static bool isAnyDragging;
	
	private Element element;
	private Vehicle vehicle;
	private static RaycastHit hitInfo; // cached void for handling raycasting perf
	private Transform xform;
	private SelectableItem selectableItem;
	
	// For elements previously on the ground that have not yet finished playback, 
	// we need to keep track of a valid spawning position to place the element if
	// player attempts to place a unit on top of a unit that has yet to finish playback.
	// Stores previous valid spawn position.
	private Vector3 previousValidPos; 
	
	private Vector3 dragAnchorScreenPos;
	/// <summary>
	/// Once the pointer has moved more than 10 pixels from the anchor, this stays true for the rest
	/// of the drag. For example, moving 12 pixels and then back to 3 pixels keeps the element
	/// following the pointer.
	/// </summary>
	private bool hasPassedThreshold; // one-time cross-over condition for allowing drag
	
	private void OnDestroy()
	{
		if (selectionIconAdapter != null) {
			selectionIconAdapter.OnPressed -= HandleIconPressed;
		}		
	}
	#endregion
	#region private methods
	
	/// <summary>
	/// Place calls Start early, so the xform check runs the lookups only once. CanDrag is still
	/// reset to true on every call.
	/// </summary>
	private void Start() {
		CanDrag = true;
		
		if (xform == null) {	
			xform = transform;
			element = GetComponent<Element>();
			vehicle = GetComponent<Vehicle>();
			selectableItem = GetComponent<SelectableItem>();
			previousValidPos = xform.position;
			isAnyDragging = false; // clear out any stale drag removals that might have been left-over. (e.g., dragging while inputGUIChecker prevents reset)
		}
	}
	
	/// <summary>
	/// Only a single touch counts. While the camera is prompting for a point, the press passes the
	/// element's position as the picked point and does not start a drag.
	/// </summary>
	private void HandleTouch() {
		if (EasyTouch.GetTouchCount() == 1) {

			if (BattleGlobals.Instance.CameraController.IsPrompting) {
				BattleGlobals.Instance.CameraController.HandlePromptPointPicked(element.xform.position);
			} else if (!IsLocked) {
				previousValidPos = xform.position;
				dragAnchorScreenPos = Input.mousePosition;
				isDragging = isAnyDragging = true;
				hasPassedThreshold = false;
			}
		}
	}
	
	private void HandleIconPressed ()
	{
		
		// Ignores icon presses while any positioner is dragging, so a second element cannot begin
		// a drag.
		if (isAnyDragging == false) {
			HandleTouch();
		}

	}
	
	private void Update() {
		
		// Input is ignored entirely while the camera prompts, so a prompt pick never moves the
		// element.
		if (BattleGlobals.Instance.CameraController.IsPrompting) {
			return;
		}
		
		if (BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Setup || element.Force != BattleGlobals.Instance.LocalPlayer.Force) {
			if (selectableItem != null) {
				selectableItem.ShowProblem = false;
			}
			// Removes only this component, and ShowProblem is cleared first so no problem marker
			// stays behind once the phase ends or the element belongs to another force.
			Destroy(this);
			
			if (BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Setup) {
				isAnyDragging = false; // temporary measure until bug fix published in EasyTouch 2.8-2.11
			}
			
		} else if (IsLocked || CanDrag == false || element.OccupiedVehicle != null) {
			// Locked elements, drag-disabled elements and elements inside a vehicle ignore all
			// input.
			return;

		} else {
		
			// with raycasting from Input.mousePosition, we use mouse button, never touchCount:
			if (Input.touchCount > 1) {
				if (isDragging) {
					// A second finger ends the current drag through Commit, which keeps the spot
					// only if it is valid.
					Commit();
				}
				return;
			}
	
			if (Input.GetMouseButtonDown(0) && !isAnyDragging) {
				Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
				// Only hits on this element's own collider within 5000 units count, and nothing
				// counts while the pointer is over the GUI.
				if (selectionCollider != null && BattleGlobals.Instance.InputGUIChecker.isMouseOnGUI == false && selectionCollider.Raycast (ray, out hitInfo, 5000)) {
					HandleTouch();
				}
				
			}
			
			if (Input.GetMouseButton(0)) {
				if (isDragging) {
					Vector3 dragFromOrigin = Input.mousePosition - dragAnchorScreenPos;
					if (dragFromOrigin.magnitude > 10) {
						hasPassedThreshold = true;
					}

					if (hasPassedThreshold) {
						if (selectableItem.IsSelected== false) {
							BattleGlobals.Instance.SelectionManager.SelectSingle(selectableItem);
						}
						
						Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
						
						// The element follows the pointer even onto invalid spots; only valid
						// points replace previousValidPos, which Commit falls back to.
						if (Physics.Raycast(ray, out hitInfo, 5000, 1024)) {		
							Place(hitInfo.point);
							
							if (IsValidPosition(hitInfo.point, true, true)) {
								previousValidPos = hitInfo.point;
								if (selectableItem != null) {
									selectableItem.ShowProblem = false;
								}
							} else {
								if (selectableItem != null) {
									selectableItem.ShowProblem = true;
								}
							}
						}
						
	
					}
				}
				
			} else if (isDragging) {
				Commit();
			}	
		}
	}
	
	/// <summary>
	/// Each member's horizontal offset is taken from the leader's old position, so members must
	/// move before the leader does. For example, leader at (0,0,0), member at (3,5,4) and pos
	/// (10,0,10) put the member at (13,0,14), since y comes from pos.
	/// </summary>
	public void Place(Vector3 pos) {
		if (xform == null) {
			Start(); // reattempt initialization if we're calling from other code (e.g., during replay)
		}
		element.UnoccupyBuilding();
		if (element.Group != null) {
			foreach (Element member in element.Group.Elements) {
				if (member != element) {
					member.UnoccupyBuilding();
					Vector3 offset = member.xform.position - xform.position;
					offset.y = 0;
					member.xform.position = pos + offset;
					member.gameObject.BroadcastMessage("HandleManuallyRepositioned");
				}
			}
		}
		xform.position = pos;
		BroadcastMessage("HandleManuallyRepositioned");
	}
	
	/// <summary>
	/// Because the fallback goes through Place, an invalid drop also returns every group member to
	/// its offset around previousValidPos.
	/// </summary>
	public void Commit() {

		if (IsValidPosition(xform.position, true, true)) {
			element.gameObject.BroadcastMessage("InitializeScenario", SendMessageOptions.DontRequireReceiver);
			
			if (element.Group != null) {
				foreach (Element member in element.Group.Elements) {
					if (member != element) {
						member.gameObject.BroadcastMessage("InitializeScenario", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		} else {
			Place(previousValidPos);
		}
		
		isDragging = isAnyDragging = false;
		if (selectableItem != null) {
			selectableItem.ShowProblem = false;
		}
	}
	
	/// <summary>
	/// A position must lie in the force's deployment zone. A nearby building with enough vacancies,
	/// or a vehicle that can embark this element, makes the spot valid without further checks.
	/// Otherwise any nearby collider that is not a free element of this group, or a blocked
	/// position, makes it invalid.
	/// </summary>
	public bool IsValidPosition(Vector3 pos, bool checkMembers, bool canOccupy) {
	
		bool occupyingPositionFound = false;
		bool valid = DeploymentZone.IsInDeploymentZone(element.Force, pos);
		
		if (valid) {
			// need to find elements/buildings within element's bounding box
			if (canOccupy && vehicle == null) {
				Collider[] hits = Physics.OverlapSphere(pos,6, 10240);
				foreach (Collider hit in hits) {
					Element otherElement = Utility.GetComponentInParents(hit.gameObject, typeof(Element)) as Element;
					Building building = Utility.GetComponentInParents(hit.gameObject, typeof(Building)) as Building;

					if (building != null) {
			
						// Without a group, the building needs only one vacancy.
						int memberCount = (element.Group == null) ? 1 : element.Group.NumMembers;
					
						if (!checkMembers || building.NumVacancies >= memberCount) {
							occupyingPositionFound = true;
							break;
						}
					} else if (otherElement != null && otherElement != element && vehicle == null) {
						Vehicle otherVehicle = otherElement.GetComponent<Vehicle>();
						if (otherVehicle != null && otherVehicle.CanEmbark(element)) {
							occupyingPositionFound = true;
							break;
						}
					}
				}
			}
			
			if (!occupyingPositionFound) {
				Collider[] hits = Physics.OverlapSphere(pos,6, 10240);
				foreach (Collider hit in hits) {
					Element otherElement = Utility.GetComponentInParents(hit.gameObject, typeof(Element)) as Element;
					// Any collider without an Element, such as a building without enough
					// vacancies, counts as an obstacle here.
					if (otherElement == null || (otherElement.OccupiedVehicle == null && otherElement.OccupiedBuilding == null && otherElement != element && (element.Group == null || otherElement.Group != element.Group))) {
						valid = false;
						break;
					}
				}
			}
			if (valid && !occupyingPositionFound) {
				if (element.IsPositionBlocked(pos)) {
					valid = false;
				}	
			}
		}

		if (checkMembers && valid && !occupyingPositionFound && element.Group != null) {
			foreach (Element member in element.Group.Elements) {
				if (member != element) {
					Vector3 offset = member.xform.position - xform.position;
					offset.y = 0;
					SetupPositioner positioner = member.GetComponent<SetupPositioner>();
					// Members are checked with both flags false, so the check recurses only one
					// level and members cannot occupy buildings. Members that have no
					// SetupPositioner are skipped.
					if ( positioner != null && !positioner.IsValidPosition(pos + offset, false, false)) {
						valid = false;
						break;
					}
				}
			}
		}
	
		return valid;
	}
	
	#endregion
	
}
