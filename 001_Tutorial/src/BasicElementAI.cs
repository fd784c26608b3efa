/*
 * Minimal simulator AI that steers an element toward a victory location during the simulator's
 * update step. It switches itself off when the element's player is not AI or when SetStageMode is
 * called. Otherwise each update queues a move waypoint for an ungrouped element or a group leader
 * while it is away from the chosen location.
 */
using UnityEngine; 

public class BasicElementAI : MonoBehaviour, ISimulator
{
    private Element element;
	
	/// <summary>
	/// Chosen once and kept, even if the location later leaves the active set.
	/// </summary>
	private VictoryLocation victoryLocation;

    // Use this for initialization
    void Start()
    {
        element = GetComponent<Element>();
    }

    public void SetStageMode()
    {
        enabled = false;
    }

    public SimulationStep Steps
    {
        get
        {
            return SimulationStep.Update;
        }
    }

    public void SimulationUpdate()
	{
		if (enabled) {
			// Without BattleGlobals the player check is skipped and the element is driven as if
			// AI-controlled.
			if (BattleGlobals.Instance != null && !BattleGlobals.Instance.GetPlayer (element.playerId).IsAI) {
				enabled = false;
			} else if (element.Group == null || element.IsLeader) {
				if(victoryLocation == null){
					// Takes the first active location and keeps it; while there is none, the
					// element is given no move.
					foreach(var location in VictoryLocation.ActiveLocations){
						victoryLocation = location;
						break;
					}
				}
				// The move is queued again on every update until the element reports it is at the
				// location.
				if (victoryLocation != null && !element.IsAtPosition (victoryLocation.xform.position)) {
					element.AddWaypoint (Command.Move, victoryLocation.xform.position, true, false);
                }
			}
		}
    }

    public void SimulationLateUpdate()
    {
    }

    public void SimulationEarliestUpdate()
    {
    }

    public void SimulationEarlyUpdate()
    {
    }

    public Element OwningElement
    {
        get
        {
            return this.element;
        }
    }
}
