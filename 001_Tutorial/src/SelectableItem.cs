/*
 * Makes one unit clickable and commandable in battle. Every enabled instance sits in a shared
 * static list that RaycastAllActive searches in list order to find the unit under a pointer ray.
 * Each instance subscribes to the shared command buttons on its first Update, but only a selected
 * group leader (or a unit with no group) turns a tap into a HandleCommand message. Each
 * LateUpdate, a selected leader on foot decides which command buttons show and places their grid
 * near the unit or its waypoint. The same pass switches the unit's selection markers.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectableItem : MonoBehaviour, ISimulator {
	public Collider selectionCollider;
	public Group group;
	private bool isSelected;
	
	/// <summary>
	/// Assigned in Start, so Awake and anything running before Start see it as null.
	/// </summary>
	public Element element;
	
	public Transform xform;
	private VisibilityManager visibilityManager;
	
	private bool showProblem;
	private bool advancedOrdersPopupActive;
	public bool advancedWaypointPopupActive;
	public bool advancedTargetPopupActive;
	private bool areAdvancedOrdersEnabled = true;
	/// <summary>
	/// Turning this off also closes the advanced orders popup. It writes the field directly, so the
	/// command buttons are not refreshed until the next LateUpdate.
	/// </summary>
	public bool AreAdvancedOrdersEnabled {
		get { return areAdvancedOrdersEnabled; }
		set { 
			areAdvancedOrdersEnabled = value; 
			if (!areAdvancedOrdersEnabled) {
				advancedOrdersPopupActive = false;
			}
		}
	}
	public bool AdvancedPopupsActive {
		get { return advancedOrdersPopupActive || advancedTargetPopupActive || advancedWaypointPopupActive; }
	}
	
	public bool AdvancedOrdersPopupActive {
		get { return advancedOrdersPopupActive; }
		// Refreshes the command buttons at once instead of waiting for LateUpdate.
		set { advancedOrdersPopupActive = value; UpdateCommandButtons(); }
	}
	
	/// <summary>
	/// A change is copied into the field of every other member of the element's group, so one
	/// member reporting a problem makes all of them show the alert marker. Setting the same value
	/// again does nothing.
	/// </summary>
	public bool ShowProblem {
		get { return showProblem; } 
		set { 
			if (showProblem != value) {
				showProblem = value;
				
				if (element.Group != null) {
					foreach (SelectableItem member in element.Group.SelectableItems) {
						if (member != this) {
							member.showProblem = value;
						}
					}
				}
			}
		}
	}
	
	public void HandleDied() {
		// With no collider, IsHit returns false, so the unit can no longer be picked by a ray.
		selectionCollider = null;
	}
	
	/// <summary>
	/// Shared by all instances. OnEnable and Start add to it without duplicates, and OnDisable
	/// removes from it. Its order decides both raycast priority and next/previous cycling in
	/// SelectionManager.
	/// </summary>
	static List<SelectableItem> activeSelectableItems = new List<SelectableItem>();
	
	private GameObject selectionIndicator;
	private GameObject selectionAlertIndicator;

	void OnDisable() {
		activeSelectableItems.Remove(this);
		// Undoes the subscriptions made in Update and resets the flag, so enabling the unit again
		// subscribes again. It is skipped when BattleGlobals is already gone.
		if (areEventsHooked && BattleGlobals.Instance != null) {
			BattleGlobals.Instance.BattleGUI.hideCommandButton.OnButtonTapped -= HandleHideButtonTapped;
			BattleGlobals.Instance.BattleGUI.unhideCommandButton.OnButtonTapped -= HandleHideButtonTapped;
			BattleGlobals.Instance.BattleGUI.huntCommandButton.OnButtonTapped -= HandleHuntButtonTapped;
			BattleGlobals.Instance.BattleGUI.infoButton.OnButtonTapped -= HandleInfoButtonTapped;
			BattleGlobals.Instance.BattleGUI.moveCommandButton.OnButtonTapped -= HandleMoveButtonTapped;
			BattleGlobals.Instance.BattleGUI.moveFastCommandButton.OnButtonTapped -= HandleMoveFastButtonTapped;
			BattleGlobals.Instance.BattleGUI.reverseCommandButton.OnButtonTapped -= HandleReverseButtonTapped;
			BattleGlobals.Instance.BattleGUI.stopCommandButton.OnButtonTapped -= HandleStopButtonTapped;
			BattleGlobals.Instance.BattleGUI.targetCommandButton.OnButtonTapped -= HandleTargetButtonTapped;
			BattleGlobals.Instance.BattleGUI.unselectCommandButton.OnButtonTapped -= HandleUnselectButtonTapped;
			BattleGlobals.Instance.BattleGUI.disembarkCommandButton.OnButtonTapped -= HandleDisembarkButtonTapped;
			areEventsHooked = false;
		}
	}

	void OnEnable() {
		if (!activeSelectableItems.Contains(this)) {
			activeSelectableItems.Add(this);
		}
	}

	// --------------------------  Grouping ------------------------
    private void Awake() {
        // Parent Group is found here, but registration waits for Start, after every sibling has
        // run Awake.
        this.xform = transform;

        // set a value for "group".  Won't get "leader"
        //  if other elements haven't registered themselves 
        //  yet into the group.  You won't find leader there
        //  until later.
        if (transform.parent != null) {
            Group parentGroup = transform.parent.gameObject.GetComponent<Group>();
            if (parentGroup != null) {
                this.group = parentGroup;
            }
        }


		selectionIndicator = Utility.FindChild(gameObject, "SelectionIndicator");
		if (selectionIndicator != null) {
			// Both markers start hidden and non-rotating. LateUpdate shows them later, based on
			// selection and ShowProblem.
			selectionIndicator.GetComponentInChildren<SelectorBase>().Rotate = false;
			selectionIndicator.SetActive(false);
		}
		
		selectionAlertIndicator = Utility.FindChild(gameObject, "SelectionAlertIndicator");
		if (selectionAlertIndicator != null) {
			selectionAlertIndicator.GetComponentInChildren<SelectorBase>().Rotate = false;
			selectionAlertIndicator.SetActive(false);
		}
    }

	private Vehicle vehicle;

    void Start() {	
		element = GetComponent<Element>();
		vehicle = GetComponent<Vehicle>();
		
		if (group != null) {
			// Registers with the group only after Element and Vehicle are fetched above.
			group.AddMember(this);
		}

		if (!activeSelectableItems.Contains(this)) {
			activeSelectableItems.Add(this);
		}

		visibilityManager = GetComponent<VisibilityManager>();

		// Goes through the property, so the orders popup flag is also cleared. The three lines
		// after it reset the remaining popup flags.
		AreAdvancedOrdersEnabled = true;
		advancedWaypointPopupActive = false;
		advancedTargetPopupActive = false;
		advancedOrdersPopupActive = false;
    }

	public static List<SelectableItem> ActiveSelectableItems {
		get { return activeSelectableItems; }
	}
	
	#region ISimulator implementation
	public SimulationStep Steps {
		get {
			return SimulationStep.Update;
		}
	}

	public void SimulationEarlyUpdate() {
	}
	
	public void SimulationLateUpdate() {
	}
	
	public void SimulationEarliestUpdate() {
	}

	public Element OwningElement {
		get {
			return element;
		}
	}

	public void SimulationUpdate() {
		// Forwards each simulation step to the group. Every member that has a group does the same.
		if(group != null){
			group.SimulationUpdate();
		}
	}
	#endregion
	
	// True once the command button events have been subscribed.
	private bool areEventsHooked = false;
	
	void Update() {

		// Every instance subscribes to the same shared buttons. HandleButtonCommand then filters
		// out taps for units that are not selected leaders. Unhide uses the hide handler, so both
		// buttons send Command.Hide.
		if (!areEventsHooked) {
			BattleGlobals.Instance.BattleGUI.hideCommandButton.OnButtonTapped += HandleHideButtonTapped;
			BattleGlobals.Instance.BattleGUI.unhideCommandButton.OnButtonTapped += HandleHideButtonTapped;
			BattleGlobals.Instance.BattleGUI.huntCommandButton.OnButtonTapped += HandleHuntButtonTapped;
			BattleGlobals.Instance.BattleGUI.disembarkCommandButton.OnButtonTapped += HandleDisembarkButtonTapped;
			BattleGlobals.Instance.BattleGUI.infoButton.OnButtonTapped += HandleInfoButtonTapped;
			BattleGlobals.Instance.BattleGUI.moveCommandButton.OnButtonTapped += HandleMoveButtonTapped;
			BattleGlobals.Instance.BattleGUI.moveFastCommandButton.OnButtonTapped += HandleMoveFastButtonTapped;
			BattleGlobals.Instance.BattleGUI.reverseCommandButton.OnButtonTapped += HandleReverseButtonTapped;
			BattleGlobals.Instance.BattleGUI.stopCommandButton.OnButtonTapped += HandleStopButtonTapped;
			BattleGlobals.Instance.BattleGUI.targetCommandButton.OnButtonTapped += HandleTargetButtonTapped;
			BattleGlobals.Instance.BattleGUI.unselectCommandButton.OnButtonTapped += HandleUnselectButtonTapped;
			areEventsHooked = true;
		}
	}
	
	private void UpdateCommandButtons() {
		// Only a selected unit that is ungrouped or the group leader, and not inside a vehicle,
		// touches the buttons. In every other case, the buttons keep their current state.
		if (isSelected) {
			if (group == null || element.IsLeader) {
				if (element.OccupiedVehicle == null) {
					// Base visibility requires that the unit is not broken, no order has been
					// given yet this turn, no waypoint drag or point prompt is underway, and the
					// phase is Orders, Setup or Realtime.
					bool showCommandButtons = (!element.IsBroken 
						&& !BattleGlobals.Instance.HasLocalPlayerOrdered 
						&& !BattleGlobals.Instance.CameraController.IsDraggingWaypoint 
						&& !BattleGlobals.Instance.CameraController.IsPrompting
						&& (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders 
							|| BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup
							|| BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime)
						&& (group == null || group.groupLeader == this));
					
					// A dead or burning unit hides its buttons during play. They stay available
					// once the game is over or while a replay file is set.
					if ((element.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead 
						 || element.BehaviorState == BehaviorStateSnapshot.BehaviorState.Burning)
						 && !BattleGlobals.Instance.IsGameOver && Globals.Instance.ReplayFilename == null) {
						showCommandButtons = false;
					}
					
					int numVisible = 0;
					
					// Each button starts from the base visibility. Each filter below can only
					// clear it, until the popup rules.
					foreach (UIButtonAdapter cmdButton in BattleGlobals.Instance.BattleGUI.CommandButtons) {
						bool shouldShowButton = showCommandButtons;
						
						// Special filtering when the kind of thing we've selected matters.
						if (shouldShowButton
							&& vehicle == null 
							&& cmdButton.showOnlyForVehicles) {
							shouldShowButton = false;
						} else if (shouldShowButton
							&& vehicle != null 
							&& cmdButton.showOnlyForInfantry) {
							shouldShowButton = false;
						}
						
						// Special filtering when we're a vehicle that requires a passenger
						if (shouldShowButton 
							&& vehicle != null
							&& cmdButton.showOnlyWhenPassengers) {
							// A button that needs passengers is hidden for an empty vehicle. In a
							// vehicle that requires occupants, it is also hidden when everyone
							// aboard is dedicated crew.
							if (vehicle.NumOccupants == 0) {
								shouldShowButton = false;
							} else if (vehicle.requiresOccupants) {
								bool anyPassengers = false;
								foreach (Element occupant in vehicle.Occupants) {
									if (!occupant.IsDedicatedCrew) {
										anyPassengers = true;
										break;
									}
								}
								if (!anyPassengers) {
									shouldShowButton = false;
								}
							}
						}
						
						// Special filtering when we're currently hiding.
						if (shouldShowButton 
							&& element.IsHiding 
							&& cmdButton.showOnlyWhenNotHiding) {
							shouldShowButton = false;
						}
						
						if (shouldShowButton
							&& !element.IsHiding 
							&& cmdButton.showOnlyWhenHiding) {
							shouldShowButton = false;
						}
						
						// Don't show other buttons during setup phase.
						if (shouldShowButton
						    && BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup 
						    && !cmdButton.showDuringSetup) {
							shouldShowButton = false;
						}
						
						if (shouldShowButton
							&& BattleGlobals.Instance.IsGameOver
							&& !cmdButton.showWhenGameOver) {
							shouldShowButton = false;
						}
						
						if (shouldShowButton
							&& cmdButton.dontShowInCMT2) {
							shouldShowButton = false;
						}
						
						if (shouldShowButton) {
							// The popup rules run in this order. An open waypoint popup leaves
							// only move-order buttons. An open target popup then leaves only
							// target-order buttons, and wins if both are open. With neither open,
							// surviving buttons show only while the advanced orders popup is
							// active.
							if (advancedWaypointPopupActive) {
								if (cmdButton.showOnlyWhenAdvancedAndMoveOrder) {
									shouldShowButton = true;
								} else {
									shouldShowButton = false;
								}	
							}
								
							if (advancedTargetPopupActive) {
								if (cmdButton.showOnlyWhenAdvancedAndTargetOrder) {
									shouldShowButton = true;
								} else {
									shouldShowButton = false;
								}
							}
							
							if (!advancedTargetPopupActive && !advancedWaypointPopupActive) {
								if (advancedOrdersPopupActive) {
									shouldShowButton = true;
								} else {
									shouldShowButton = false;
								}
							}	
						}

						
						// SetActive is called only when the state differs, to avoid toggling every
						// frame.
						if (cmdButton.gameObject.activeInHierarchy != shouldShowButton) {
							cmdButton.gameObject.SetActive(shouldShowButton);
						}
						
						if (shouldShowButton) {
							numVisible++;
						} 						
					}
					
					// The grid is activated and placed only when at least one button is visible.
					// With zero visible buttons, it is left as it was.
					if (numVisible > 0) {
						if (!BattleGlobals.Instance.BattleGUI.commandButtonsGrid.gameObject.activeInHierarchy) {
							BattleGlobals.Instance.BattleGUI.commandButtonsGrid.gameObject.SetActive(true);
						}

						BattleGlobals.Instance.BattleGUI.commandButtonsGrid.Reposition();

						// The row is 0.054 viewport units wide per button. For example, 4 buttons
						// give 0.216.
						float horizontalWidth = numVisible * 0.054f;
						
						Vector3 commandButtonWorldPos = xform.position;
						commandButtonWorldPos.y += 10f;
						
						// While the orders or waypoint popup is open and the editor holds a
						// waypoint, the grid anchors 2 units above that waypoint and the waypoint
						// flag is set. Otherwise the flag is cleared. The flag changed here steers
						// the button filtering on the next call.
						if (advancedWaypointPopupActive || advancedOrdersPopupActive) {
							if (BattleGlobals.Instance.waypointEditor.Waypoint != null) {
								commandButtonWorldPos = BattleGlobals.Instance.waypointEditor.Waypoint.xform.position;
								commandButtonWorldPos.y += 2f;
								advancedWaypointPopupActive = true;
							} else {
								advancedWaypointPopupActive = false;
							}
						} else {
							advancedWaypointPopupActive = false;
						}
						
						Vector3 commandButtonViewportPos = Camera.main.WorldToViewportPoint(commandButtonWorldPos);
						// Lifts the grid 0.125 of the screen above the anchor before clamping.
						commandButtonViewportPos.y += 0.125f;
						
						if (commandButtonViewportPos.z < 0) {
							// Then it's behind the camera and the x gets flipped around.
							commandButtonViewportPos.x = 1f - commandButtonViewportPos.x;
							commandButtonViewportPos.y = 0.15f;
							commandButtonViewportPos.z = 0.1f;
						}
						
						// Clamp command buttons to inside screen.
						if (commandButtonViewportPos.y < 0.15f) {
							commandButtonViewportPos.y = 0.15f;
						}
						if (commandButtonViewportPos.y > 0.85f) {
							commandButtonViewportPos.y = 0.85f;
						}
						// Centres the row on the anchor, then keeps it between 0.075 and 0.86. For
						// example, with the anchor at x 0.9 and 4 buttons, x becomes 0.792. Then
						// 0.792 + 0.216 = 1.008 exceeds 0.86, so x becomes 0.644.
						commandButtonViewportPos.x -= horizontalWidth / 2f;
						if (commandButtonViewportPos.x < 0.075f) {
							commandButtonViewportPos.x = 0.075f;
						}
						if ((commandButtonViewportPos.x + horizontalWidth) > (0.86f)) {
							commandButtonViewportPos.x = 0.86f - horizontalWidth;
						}
						
						// Calculate the position of the command buttons in Unity world space
						// and then move it to screen space.
						commandButtonWorldPos = BattleGlobals.Instance.BattleGUI.nguiCamera.ViewportToWorldPoint(
							commandButtonViewportPos
						);
						
						// Flattens onto the NGUI plane at z 0 after converting through the NGUI
						// camera.
						commandButtonWorldPos.z = 0;
						
						BattleGlobals.Instance.BattleGUI.commandButtonsGrid.transform.position = commandButtonWorldPos;
					}
				}
			}
		}
	}

	void LateUpdate() {
		// Runs after every Update, so the buttons reflect this frame's phase and popup state.
		UpdateCommandButtons();

		if (isSelected) {
			
			// A selected unit shows exactly one marker: the alert one while ShowProblem is set,
			// the normal one otherwise. A marker the unit lacks is skipped.
			if (selectionIndicator != null) {
				selectionIndicator.SetActive(!ShowProblem);
			}
			if (selectionAlertIndicator != null) {
				selectionAlertIndicator.SetActive(ShowProblem);
			}
		} else {
			if (selectionIndicator != null) {
				selectionIndicator.SetActive(false);
			} 
			
			if (selectionAlertIndicator != null) {
				selectionAlertIndicator.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// A single hit record shared by all instances. IsHit overwrites it on every call.
	/// </summary>
	static RaycastHit hitInfo = new RaycastHit();

	/// <summary>
	/// Raycasts all active items
	/// </summary>
	/// <returns>
	/// The first visible item hit by the ray, or null.
	/// </returns>
	/// <param name='localPlayerOnly'>
	/// If set to <c>true</c> enforce only matching player selection.
	/// </param>
	public static SelectableItem RaycastAllActive(Ray ray, bool localPlayerOnly) {
		// Returns the first match in list order, not the nearest hit. With localPlayerOnly set,
		// items without an Element are still kept.
		SelectableItem result = null;
		foreach (SelectableItem item in activeSelectableItems) {
			if (item.visibilityManager == null || item.visibilityManager.IsVisible) {
				if (item.IsHit(ray)) {
					bool keepIt = true;
					if (localPlayerOnly) {
						Element elem = item.GetComponent<Element>();
						if (elem != null) {
							if (elem.playerId != BattleGlobals.Instance.LocalPlayer.Id) {
								keepIt = false;
							}
						}
					}
					if (keepIt) {
						result = item;
						break;
					}
				}
			}
		}
		
		return result;
	}
	
	public bool IsHit(Ray ray) {
		// Units riding in a vehicle are never hit, so taps reach the vehicle instead.
		if (selectionCollider == null || element.OccupiedVehicle != null) {
			return false;
		}
		return selectionCollider.Raycast(ray, out hitInfo, 10000f) && hitInfo.collider != null;
	}
	
	public void HandleDoubleTap() {
		BattleGlobals.Instance.ElementInfoGUI.Element = GetComponent<Element>();
	}
	
	public static bool AreCommandsLocked {
		get; set;
	}
	
	public bool IsSelected {
		get { 
			return isSelected; 
		} 
		
		set {
			// Only a real change is passed on to the group.
			if (isSelected != value) {
				isSelected = value;
				if (group != null) {
					group.HandleMemberSelection(value);
				}
			}
		}
	}
	
	private void HandleMoveButtonTapped() {
		HandleButtonCommand(Command.Move);
	}
	
	private void HandleMoveFastButtonTapped() {
		HandleButtonCommand(Command.MoveFast);
	}
		
	private void HandleReverseButtonTapped() {
		HandleButtonCommand(Command.Reverse);
	}
	private void HandleDisembarkButtonTapped(){
		HandleButtonCommand(Command.Disembark);
	}
	private void HandleTargetButtonTapped() {
		HandleButtonCommand(Command.Target);
	}
	
	private void HandleHideButtonTapped() {
		HandleButtonCommand(Command.Hide);
	}
	
	private void HandleHuntButtonTapped() {
		HandleButtonCommand(Command.Hunt);
	}

	private void HandleInfoButtonTapped() {
		HandleButtonCommand(Command.Info);
	}
	
	private void HandleStopButtonTapped() {
		HandleButtonCommand(Command.Stop);
	}
	
	private void HandleUnselectButtonTapped() {
		HandleButtonCommand(Command.Unselect);
	}	
	
	private void HandleButtonCommand(Command command) {
		// A tap is ignored while commands are globally locked, when this unit is not selected, or
		// when it is a non-leader group member. Otherwise HandleCommand is sent to this
		// GameObject's components and the command is logged to analytics.
		if (!AreCommandsLocked) {
			if (isSelected) {
				// Don't send orders to child elements.
				if (group == null || group.groupLeader == this) {
					SendMessage("HandleCommand", command);
					AnalyticsManager.Instance.TrackEvent("Command:" + command);
				}
			}
		}
	}
}
