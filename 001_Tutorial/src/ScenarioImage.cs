/*
 * Subscribes to the list's item-selected event in Start; the handler and Update do nothing.
 */
using UnityEngine;

public class ScenarioImage : MonoBehaviour
{
	public ScrollableList scenarioList;

	void Start()
	{
		scenarioList.OnItemSelected += HandleScenarioSelected;
	}

	void Update()
	{
	}

	private void HandleScenarioSelected(string item)
	{
	}
}
