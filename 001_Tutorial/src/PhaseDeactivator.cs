/*
 * Each frame, deactivates its GameObject once the battle's current phase differs from the
 * configured one.
 */
using UnityEngine;

public class PhaseDeactivator : MonoBehaviour {
	public BattleGlobals.Phase phase;

	void Update()
	{
		if (BattleGlobals.Instance.CurrentPhase != phase)
		{
			gameObject.SetActive(false);
		}
	}
}
