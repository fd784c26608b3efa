using UnityEngine;
using CombatMissionCommon;

public class ScoreManager : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}

	public void HandleSimulationEnding()
	{
		VictoryLocation.CalculateAllScores();
	}

	/// <summary>
	/// Adds the full casualty value of each dead or burning enemy element, and half the value for
	/// enemy elements whose force surrendered. Example: a 10-point enemy killed adds 10; one
	/// surrendered adds 5.
	/// </summary>
	public float CalcScore(Force force)
	{
		// First start with any points earned
		float retVal = VictoryLocation.GetScore(force);

		// Subtract some points for any casualties
		foreach (Element elem in BattleGlobals.Instance.ActiveElements)
		{
			if (elem.Force != force && 
			   (elem.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead || 
			    elem.BehaviorState == BehaviorStateSnapshot.BehaviorState.Burning))
			{
				retVal += elem.casualtyScoreValue;
			}
			// Award points for enemy troops having surrendered
			else if (elem.Force != force && elem.Force.HasSurrendered)
			{
				retVal += elem.casualtyScoreValue * 0.5f;
			}
		}

		return retVal;
	}
}
