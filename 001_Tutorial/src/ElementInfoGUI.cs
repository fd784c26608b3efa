/*
 * Drives an info panel for one focused element: setting Element shows or hides the root object and
 * rebuilds every label and light from that element, or from its whole group when it has one.
 * Update keeps the focus in step with the battlefield selection, clears it in the Calculation
 * phase or on a click inside the panel, and rebuilds every two seconds during playback so the
 * damage shown follows the replay. Build gathers component damage and munitions into merged
 * display rows, then joins them into multi-line label text.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ElementInfoGUI : MonoBehaviour
{
	public GameObject rootObject;
	public UILabel ammo;
	public UILabel components;
	public UISprite[] componentLights;
	public UILabel fatigueLabel;
	public UILabel suppressionLabel;
	public UILabel qualityLabel;
	public UILabel elementNameLabel;
	public UISprite fatigueLight;
	public UISprite qualityLight;
	public UISprite suppressionLight;
	public UISprite portrait;
	public UIButtonAdapter closeButton;

	private Element element;
	// the basenamed element (or in the case of element.group, the current contextual element)

	private SelectableItem selectableItem;
	// for showing the Element info of whatever is selected

	private Soldier soldier;

	private float previousRefreshTime;

	void Start ()
	{
		// Rebuilds on entering the Orders phase so values changed during earlier phases show once
		// orders begin.
		BattleGlobals.Instance.OnPhaseChanged += (obj) => {
			if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders && element != null) {
				Build ();
			}
		};

		// Goes through the Element setter, which hides the panel.
		closeButton.OnButtonTapped += () => { 
			Element = null;
		};
	}

	void Update ()
	{
		// zero out the selected element during the calculation phase
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Calculation) {
			Element = null;
		} else {
			// set the focused element to whatever was last selected on the battlefield if it's not currently selected
			if (element != null && BattleGlobals.Instance.SelectionManager.NumSelected > 0 && !selectableItem.IsSelected) {
				// Takes just the first selected item; assigning Element rebuilds the panel for it.
				foreach (SelectableItem item in BattleGlobals.Instance.SelectionManager.SelectedItems) {
					selectableItem = item;
					Element = selectableItem.GetComponent<Element>();
					break;
				}

				// change focused element to the group leader in case this was a member of a group (most of the time - not when center-clicked)
				if (element.Group != null) {
					Element = element.Group.leader.element;
				}
			}
			
			// refresh contents if it's playback and 2 seconds have passed - this is an easy way to reflect damage values
			// (the better way would be to only update the labels after SetPlaybackTime has finished)
			if (element != null && BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback && Time.time - previousRefreshTime >= 2f) {
				Build ();
				previousRefreshTime = Time.time;
			}

			// zero out the focused element if currently selected element was clicked
			if (Input.GetMouseButtonDown (0) && IsMouseWithin) {
				Element = null;
			}
		}
	}

	public bool IsMouseWithin { get; set; }

	/// <summary>
	/// Flattens the components of every element in the group; element.Group must be non-null, which
	/// BuildDamageDisplays checks before calling.
	/// </summary>
	private IEnumerable<ElementComponent> GetAllElementComponentsInGroup ()
	{
		foreach (Element groupElement in element.Group.Elements) {
			foreach (ElementComponent elementComponent in groupElement.ElementComponents) {
				yield return elementComponent;
			}
		}
	}

	/// <summary>
	/// Same flattening for munitions, but burning or dead elements are skipped so their ammo is not
	/// counted.
	/// </summary>
	private IEnumerable<Munition> GetAllGroupMunitions ()
	{
		foreach (Element groupElement in element.Group.Elements) {
			if (groupElement.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning
				&& groupElement.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead) 
			{
				foreach (Munition munition in groupElement.Munitions) {
					yield return munition;
				}
			}
		}
	}

	/// <summary>
	/// Assigning the current element again does nothing; any change shows or hides rootObject to
	/// match and rebuilds, and Build with null only clears selectableItem.
	/// </summary>
	public Element Element {
		get { return element; }
		set {
			if (element != value) {
				element = value;

				// close window when the element is cleared - deactivating the root object is a 
				// bit quicker than enabling/disabling the actual guiTexture component.
				if (element == null && rootObject.activeInHierarchy) {
					rootObject.SetActive (false);
				} else if (element != null && !rootObject.activeInHierarchy) {
					rootObject.SetActive (true);
				}
				Build ();
			}
		}
	}

	List<DamageDisplay> damageDisplays = new List<DamageDisplay> ();

	List<MunitionDisplay> munitionDisplays = new List<MunitionDisplay> ();

	private void Build ()
	{
		if (element == null) {
			selectableItem = null;
		}

		if (element != null) {
			selectableItem = element.GetComponent<SelectableItem> ();
			soldier = element.GetComponent<Soldier> ();

			// Display rows are built first because the ammo and component text below are read from
			// them.
			BuildDamageDisplays ();
			BuildMunitionDisplays ();

			elementNameLabel.text = LocalizationManager.Instance.GetString(element.elementTypeName);

			fatigueLabel.text = LocalizationManager.Instance.GetString("Rested");
			fatigueLight.spriteName = "GreenLight";
			// Fatigue bands: above 0.75 is red Exhausted, above 0.25 yellow Tired, above 0.05
			// green Ok, otherwise green Rested; a fatigue of 0.3 shows Tired.
			if (soldier != null) {
				if (soldier.fatigue > 0.75f) {
					fatigueLabel.text = LocalizationManager.Instance.GetString("Exhausted");
					fatigueLight.spriteName = "RedLight";
				} else if (soldier.fatigue > 0.25f) {
					fatigueLabel.text = "Tired";
					fatigueLight.spriteName = "YellowLight";
				} else if (soldier.fatigue > 0.05f) {
					fatigueLabel.text = LocalizationManager.Instance.GetString("OkCaps");
				}
			}

			qualityLabel.text = LocalizationManager.Instance.GetString("Regular");
			qualityLight.spriteName = "GreenLight";
			// Only Green quality turns the light yellow; Regular, Elite and Veteran all stay
			// green.
			if (element.quality == TroopQuality.Elite) {
				qualityLabel.text = LocalizationManager.Instance.GetString("Elite");
			} else if (element.quality == TroopQuality.Green) {
				qualityLabel.text = "Green";
				qualityLight.spriteName = "YellowLight";
			} else if (element.quality == TroopQuality.Veteran) {
				qualityLabel.text = LocalizationManager.Instance.GetString("Veteran");
			}

			// Broken wins over suppression; otherwise the checks run in order and the first
			// threshold the suppression falls below picks the label, with every level from Alert
			// up shown yellow.
			if (element.IsBroken) {
				suppressionLabel.text = LocalizationManager.Instance.GetString("Broken!");
				suppressionLight.spriteName = "RedLight";
			} else if (element.Suppression < Element.SuppressionAlertThreshold) {
				suppressionLabel.text = LocalizationManager.Instance.GetString("OkCaps");
				suppressionLight.spriteName = "GreenLight";
			} else if (element.Suppression < Element.SuppressionAlarmedThreshold) {
				suppressionLabel.text = LocalizationManager.Instance.GetString("Alert");
				suppressionLight.spriteName = "YellowLight";
			} else if (element.Suppression < Element.SuppressionPanicThreshold) {
				suppressionLabel.text = LocalizationManager.Instance.GetString("Alarmed");
				suppressionLight.spriteName = "YellowLight";
			} else {
				suppressionLabel.text = LocalizationManager.Instance.GetString("Paniced");
				suppressionLight.spriteName = "YellowLight";
			}

			portrait.spriteName = element.portraitName;

			string ammoString = string.Empty;
			foreach (var ammoDisplay in munitionDisplays) {
				ammoString += ammoDisplay.MunitionName + " x " + ammoDisplay.QuantityLabel + "\n";
			}
			if (ammoString.Length > 0) {
				ammoString = ammoString.Substring (0, ammoString.Length - 1); // chop off the last newline char
			}
			ammo.text = ammoString;

			string componentsString = string.Empty;
			foreach (var damageDisplay in damageDisplays) {
				componentsString += damageDisplay.Label + "\n";
			}
			if (componentsString.Length > 0) {
				componentsString = componentsString.Substring (0, componentsString.Length - 1); // chop off the last newline char
			}
			components.text = componentsString;
			// Lights pair with display rows by index; rows past the number of lights get no light,
			// and spare lights are hidden by the next loop.
			for (int i = 0; i < damageDisplays.Count && i < componentLights.Length; i++) {
				componentLights [i].gameObject.SetActive (true);
				if (damageDisplays [i].Status == DisplayLightStatus.Green) {
					componentLights [i].spriteName = "GreenLight";
				} else if (damageDisplays [i].Status == DisplayLightStatus.Yellow) {
					componentLights [i].spriteName = "YellowLight";
				} else {
					componentLights [i].spriteName = "RedLight";
				}
			}
			for (int i = damageDisplays.Count; i < componentLights.Length; i++) {
				componentLights [i].gameObject.SetActive (false);
			}

		}
	}

	private void BuildDamageDisplays ()
	{
		damageDisplays.Clear ();

		IEnumerable<ElementComponent> allComponents = null;

		if (element.Group != null) {
			// grouped elements return a combined element component readout
			allComponents = GetAllElementComponentsInGroup ();
		} else {
			allComponents = element.ElementComponents;
		}

		foreach (var comp in allComponents) {

			DisplayLightStatus status = DisplayLightStatus.Green;
			// Damage is remaining endurance over original endurance, so above 0.99 counts as
			// intact and green, anything down to just above 0.001 is yellow, and near zero is red.
			if (comp.Damage > 0.99f) {
				status = DisplayLightStatus.Green;
			} else if (comp.Damage > 0.001f) {
				status = DisplayLightStatus.Yellow;
			} else {
				status = DisplayLightStatus.Red;
			}

			// Components sharing both name and status merge into one row with a count, so two
			// intact components of the same name show as one row with " x 2".
			var disp = damageDisplays.FirstOrDefault (x => x.ComponentName == comp.componentName && x.Status == status);
			if (disp != null) {
				disp.Quantity++;
			} else {
				damageDisplays.Add (new DamageDisplay () {
					ComponentName = comp.componentName,
					Quantity = 1,
					Status = status
				});
			}
		}

		// Prepare runs only after counting ends, since the label it makes includes Quantity.
		foreach (var disp in damageDisplays) {
			disp.Prepare ();
		}
	}

	private void BuildMunitionDisplays ()
	{
		munitionDisplays.Clear ();

		IEnumerable<Munition> allMunitions = null;
		if (element.Group != null) {
			// grouped elements return a combined element component readout
			allMunitions = GetAllGroupMunitions ();
		} else {
			allMunitions = element.Munitions;
		}

		foreach (var munition in allMunitions) {
			// Munitions merge by name alone and sum numAvailable, so 3 and 5 of the same name show
			// as one row of 8.
			var disp = munitionDisplays.FirstOrDefault (x => x.MunitionName == munition.munitionName);
			if (disp != null) {
				disp.Quantity += munition.numAvailable;
			} else {
				munitionDisplays.Add (new MunitionDisplay () {
					MunitionName = munition.munitionName,
					Quantity = munition.numAvailable
				});
			}
		}

		foreach (var disp in munitionDisplays) {
			disp.Prepare ();
		}
	}
		
}

/// <summary>
/// One row of the component readout: a component name, how many components share it with the same
/// status, and that status, turned into text by Prepare.
/// </summary>
class DamageDisplay
{
	internal string ComponentName { get; set; }
	internal int Quantity { get; set; }
	internal DisplayLightStatus Status { get; set; }

	string label;

	internal string Label {
		get { return label; }
	}

	/// <summary>
	/// Label stays null until this runs; a single component shows only its localized name, while
	/// more append " x " and the count.
	/// </summary>
	internal void Prepare ()
	{
		label = LocalizationManager.Instance.GetString (ComponentName);
		
		if (Quantity > 1) {
			label += " x " + Quantity;
		}
	}
}
