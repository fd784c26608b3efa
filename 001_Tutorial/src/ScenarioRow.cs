/*
 * A row in the scenario list. Its IsSelected setter colours the name by selection and licence
 * state, and shows the description only for the selected row.
 */
using UnityEngine;
using CombatMissionCommon;

public class ScenarioRow : MonoBehaviour
{
	public UILabel scenarioName;
	public UILabel scenarioDescription;

	public string thumbnailSpriteName;

	Color selectedColor = new Color(1.0f, 1.0f, 0.0f, 1.0f);

	Color unselectedColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

	Color selectedPremiumColor = new Color(1.0f, 1.0f, 0.0f, 1.0f);

	/// <summary>
	/// The light green marks a premium scenario the player does not own.
	/// </summary>
	Color unselectedPremiumColor = new Color(0.7f, 1.0f, 0.7f, 1.0f);

	private bool isSelected;

	public ScenarioManager.ScenarioId scenarioId;

	void Start()
	{
		IsSelected = false;
	}
	
	public string ScenarioName
	{
		set
		{
			scenarioName.text = value;
		}
	}

	public bool IsSelected
	{
		get { return isSelected; }
		set
		{
			isSelected = value;
			
			if (isSelected)
			{
                // IsLicensed is true for every non-premium scenario, so the premium colours appear
                // only on premium scenarios that are not yet owned.
                if (!ScenarioManager.IsLicensed(scenarioId))
                {
                    scenarioName.color = selectedPremiumColor;
                }
                else
                {
                    scenarioName.color = selectedColor;
                }
                scenarioDescription.gameObject.SetActive(true);
            }
			else
			{
                if (!ScenarioManager.IsLicensed(scenarioId))
                {
                    scenarioName.color = unselectedPremiumColor;
                }
                else
                {
				    scenarioName.color = unselectedColor;
                }
				scenarioDescription.gameObject.SetActive(false);
			}
		}
	}
}
