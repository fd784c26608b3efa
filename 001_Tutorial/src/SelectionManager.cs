/*
 * Keeps the local player's current selection of SelectableItems and keeps each item's IsSelected
 * flag in step with it. Single selection and toggling redirect a grouped item to its group leader.
 * Next/previous cycling walks the shared active-item list and skips units that are not local, not
 * leaders or aboard vehicles. Any phase other than Orders, Setup or Realtime empties the selection
 * every frame. The isSelecting and isClearing flags stop nested calls while a selection change is
 * underway.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SelectionManager : MonoBehaviour {
	private bool isSelecting;						// Whether we are in the middle of selecting any element
	private bool isClearing;						// Clearing the current selection?  Important to do early
													// because replay mode clears and selects multiple times per turn.
	private List<SelectableItem> selectedItems = new List<SelectableItem>();
	
	
	// Use this for initialization
	void Start() {
	}
	
	// Update is called once per frame
	void Update() {
		// Outside the three command phases, ClearSelection runs each frame, which also finishes
		// any pending point prompt.
		if (BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Orders 
			&& BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Setup
			&& BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Realtime) {
			
			ClearSelection();
		}
	}
	
	public void ToggleSelectSingle(SelectableItem item) {	
		// Closes every popup on the current selection before the selection changes.
		foreach (SelectableItem member in selectedItems) {
			member.AdvancedOrdersPopupActive = member.advancedTargetPopupActive = member.advancedWaypointPopupActive = false;
		}
		
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup 
			|| BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders
			|| BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime) {
			
			if (item.group != null) {
				item = item.group.leader.selectableItem;
			}
			
			// Measured before ClearSelection empties the list. Tapping the only selected leader
			// deselects it, while tapping any other item selects just that item.
			bool isToggledOff = selectedItems.Contains(item);
			
			ClearSelection();
			
			if (isToggledOff) {
				item.IsSelected = false;
			} else {
				selectedItems.Add(item);
				item.IsSelected = true;
			}
		}
	}
	
	public void SelectSingle(SelectableItem item) {	
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup 
			|| BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders
			|| BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime) {
			
			if (item.group != null) {
				item = item.group.leader.selectableItem;
			}
			
			ClearSelection();
			
			selectedItems.Add(item);
			item.IsSelected = true;
		}
	}
	
	/// <summary>
	/// A candidate belongs to the local player, leads its group or has none, and is not inside a
	/// vehicle.
	/// </summary>
	private bool IsSelectionCandidate(SelectableItem item) {
		bool isLocalPlayer = (item.element.playerId == BattleGlobals.Instance.LocalPlayer.Id);
		bool isLeader = (item.element.Group == null || item.element.IsLeader);
		bool isNotOnVehicle = (item.element.OccupiedVehicle == null);
		return (isLocalPlayer && isLeader && isNotOnVehicle);
	}
	
	private int FindSelectedItemIndex() {
		// Returns the active-list index of the first candidate that is selected, or -1 when none
		// is.
		int startIndex = -1;
		if(selectedItems != null) {
			for (int i = 0; i < SelectableItem.ActiveSelectableItems.Count; ++i) {
				SelectableItem item = SelectableItem.ActiveSelectableItems[i];
				
				if (IsSelectionCandidate(item) && selectedItems.Contains(item)) {
					startIndex = i;
					break;
				}
			}
		}
		return startIndex;
	}
		
	private SelectableItem FindSelectableItem(int startIndex, int direction) {
		SelectableItem selected = null;
		
		int count = SelectableItem.ActiveSelectableItems.Count;
		// Steps once and wraps at both ends. For example, with count 5, index 5 wraps to 0 and
		// index -1 wraps to 4. The loop stops on a candidate, on returning to startIndex, or after
		// count steps. So the starting item itself is never returned, and null means nothing else
		// qualifies.
		int index = startIndex + direction;
		if (index > count - 1) {
			index = 0;
		} else if (index < 0) {
			index = count - 1;
		}
		int steps = 0;
		while (index != startIndex && selected == null && steps < count) {
			SelectableItem newOne = SelectableItem.ActiveSelectableItems[index];
			
			if (IsSelectionCandidate(newOne)) {
				selected = newOne;
			} else {
				index += direction;
				if (index > SelectableItem.ActiveSelectableItems.Count - 1) {
					index = 0;
				} else if (index < 0) {
					index = SelectableItem.ActiveSelectableItems.Count - 1;
				}				
			}
			steps++;
		}
		return selected;
	}
		
	public void SelectNext() {
		if (SelectableItem.ActiveSelectableItems.Count > 0) {
			int startIndex = FindSelectedItemIndex();
			
			SelectableItem selected = FindSelectableItem(startIndex, 1);
				
			if (selected != null) {
				SelectSingle(selected);
			}
		}
	}
	
	public void SelectPrevious() {
		if (SelectableItem.ActiveSelectableItems.Count > 0) {
			int startIndex = FindSelectedItemIndex();
			
			// With nothing selected, -1 becomes one past the last index so the backward scan starts
			// at the last item.
			if (startIndex < 0) { 
				startIndex = SelectableItem.ActiveSelectableItems.Count;
			}
			
			SelectableItem selected = FindSelectableItem(startIndex, -1);
			
			if (selected != null) {
				SelectSingle(selected);
			}
		}
	}
	
	public void Select(IEnumerable<SelectableItem> items) {
		if (!isSelecting) {
			if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders 
				|| BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup
				|| BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime) {
				isSelecting = true;
				ClearSelection();
				
				foreach (SelectableItem item in items) {
					// Items are added exactly as given, with no redirection to group leaders and
					// no duplicate check.
					selectedItems.Add(item);
					item.IsSelected = true;
				}
				isSelecting = false;
			}
		}
	}
	
	public void Unselect(IEnumerable<SelectableItem> items) {
		if (!isSelecting) {
			isSelecting = true;
			foreach (SelectableItem item in items) {
				selectedItems.Remove(item);
				item.IsSelected = false;
			}
			isSelecting = false;
		}
	}
	
	public void ClearSelection() {
		if (!isClearing) {
			// Called even when the selection is already empty.
			BattleGlobals.Instance.CameraController.FinishPromptForPoint();
			
			isClearing = true;

			
			// Works on a copy, so selectedItems itself is not enumerated while items react to
			// losing selection.
			List<SelectableItem> itemsToUnselect = new List<SelectableItem>(selectedItems);
			foreach (SelectableItem item in itemsToUnselect) {
				item.IsSelected = false;
			}
			selectedItems.Clear();

			isClearing = false;
		}
	}
	
	public Element GetSelectedElement() {
		if (selectedItems.Count > 0) {
			// With several items selected, only the first one added is returned.
			return selectedItems[0].element;
		} else {
			return null;
		}
	}
	
	public bool AreAnySelected {
		get { return selectedItems.Count > 0; }
	}
	
	public int NumSelected {
		get { return selectedItems.Count; }
	}
	
	public int NumSelectedElements {
		get {
			int count = 0;
			foreach (SelectableItem item in selectedItems) {
				if (item.element != null) {
					count += 1;
				}
			}
			return count;
		}
	}
	
	public IEnumerable<SelectableItem> SelectedItems {
		get { 
			// Enumerates the live list lazily. Changing the selection while a caller is still
			// iterating makes the List enumerator throw.
			foreach (SelectableItem item in selectedItems) {
				yield return item;
			}
		}
	}
	
	public IEnumerable<GameObject> SelectedObjects {
		get { 
			foreach (SelectableItem item in selectedItems) {
				yield return item.gameObject;
			}
		}
	}

	public IEnumerable<Element> SelectedElements {
		get {
			foreach (SelectableItem item in selectedItems) {
				yield return item.element;
			}
		}
	}
}
