/*
 * Coordinates registered AI agents. It pairs agents into bounding-overwatch teams, alternates
 * which partner overwatches, and decides whether the opponent should surrender.
 * SimulationEarliestUpdate does this work at most once per 15 seconds of simulation time.
 * ConsiderSurrender calls CalculateScores(false) on the active victory locations and sets a flag,
 * so the next SimulationLateUpdate calls CalculateScores(true) on them. CanSurrender is static and
 * starts true.
 */
using System.Collections.Generic;
using UnityEngine;

public class Conductor : MonoBehaviour
{
    private List<AgentBase> agents = new List<AgentBase>();
    static public bool CanSurrender { get; set; }
    
    /// <summary>
    /// Starting at float.MinValue makes the first SimulationEarliestUpdate pass the period check at
    /// once.
    /// </summary>
    private float previousTickTime = float.MinValue;
    private float conductorThinkPeriod = 15.0f;
    private bool restoreVictoryCalculations;
    static Conductor()
    {
        CanSurrender = true;
    }

    public void Register(AgentBase agent)
    {
        agents.Add(agent);
    }
    public void Unregister(AgentBase agent)
    {
        agents.Remove(agent);
    }

    public void InitializeAgents()
    {
        foreach (AgentBase agent in agents)
        {
            agent.Initialize();
        }
    }

    /// <summary>
    /// In use if any agent using its firing position is within 6 units in 2D; the search stops at
    /// the first match.
    /// </summary>
    public bool IsFiringPositionInUse(Vector3 pos)
    {
        bool isInUse = false;
        foreach (AgentBase agent in agents)
        {
            if (agent.isUsingFiringPosition && Utility.IsWithin2D(agent.firingPosition, pos, 6.0f))
            {
                isInUse = true;
                break;
            }
        }
        return isInUse;
    }

    public void SimulationLateUpdate()
    {
        if (restoreVictoryCalculations)
        {
            foreach (VictoryLocation location in VictoryLocation.ActiveLocations)
            {
                location.CalculateScores(true);
            }
            restoreVictoryCalculations = false;
        }
    }

    public void SimulationEarliestUpdate()
    {
        // Periods are measured from the last tick, not a fixed grid: with updates at 14.9 and 15.1
        // seconds the tick runs at 15.1, and the next at 30.1 or later.
        if (BattleGlobals.Instance.SimulationTimeTotal - previousTickTime >= conductorThinkPeriod)
        {
            if (CanSurrender)
            {
                ConsiderSurrender();
            }
            BuildBoundingOverwatchTeams();
            foreach (AgentBase agent in agents)
            {
                // Only paired agents whose last change is at least 5 seconds old flip, and the
                // partner is set to the opposite state.
                if (agent.OverwatchPartner != null && BattleGlobals.Instance.SimulationTimeTotal - agent.PreviousOverwatchChangeTime >= 5.0f)
                {
                    agent.IsOnOverwatch = !agent.IsOnOverwatch;
                    agent.OverwatchPartner.IsOnOverwatch = !agent.IsOnOverwatch;
                }
            }
            previousTickTime = BattleGlobals.Instance.SimulationTimeTotal;
        }
    }

    bool IsContributingToVictoryLocation(VictoryLocation location, Element e)
    {
        bool isContributing = false;
        Vector3 locationToElement = location.xform.position - e.xform.position;
        locationToElement.y = 0.0f;
        // Subtracting 90% of the radius means an element counts within 1.9 radii; with radius 10,
        // a distance of 18 gives 9 and contributes, while 20 gives 11 and does not.
        float distanceToCheck = locationToElement.magnitude - location.radius * 0.9f;
        if (distanceToCheck <= location.radius)
        {
            isContributing = true;
        }
        return isContributing;
    }

    bool CanContributeMoreToVictoryLocation(VictoryLocation location, Element e)
    {
        bool isHopeful = false;
        Vector3 locationToElement = location.xform.position - e.xform.position;
        locationToElement.y = 0.0f;
        float distanceToCheck = locationToElement.magnitude - location.radius * 0.9f;
        if (distanceToCheck > location.radius && e.CanMove)
        {
            // Time left is the remaining turns times turn length, minus elapsed time, plus 20
            // seconds. For example, radius 10 and distance 50 give 41 to cover; 60 seconds left
            // gives 80, so the required speed of about 0.51 must be below MaxMovementSpeed.
            float timeRemaining = BattleGlobals.Instance.turnsRemaining * BattleGlobals.TurnLength - BattleGlobals.Instance.SimulationTimeElapsed;
            timeRemaining += 20.0f;
            float speedRequired = distanceToCheck / timeRemaining;

            if (speedRequired < e.MaxMovementSpeed)
            {
                isHopeful = true;
            }
        }
        return isHopeful;
    }

    void ConsiderSurrender()
    {
        // Surrender is considered only when blue outscores red at every active location, and
        // never when there are no locations.
        bool allAreCalculatedLosers = VictoryLocation.AreAnyActive;
        // Stops at the first location where BlueScore does not exceed RedScore.
        foreach (VictoryLocation location in VictoryLocation.ActiveLocations)
        {
            location.CalculateScores(false);
            if (location.BlueScore <= location.RedScore)
            {
                allAreCalculatedLosers = false;
                break;
            }
        }
        // Set even when no locations are active, so the late update always recalculates after a
        // surrender check.
        restoreVictoryCalculations = true;

        if (allAreCalculatedLosers)
        {
            bool noContributors = true;
            foreach (VictoryLocation location in VictoryLocation.ActiveLocations)
            {
                // The break leaves only the element loop; later locations are still scanned, but
                // noContributors stays false.
                foreach (Element e in BattleGlobals.Instance.ActiveElements)
                {
                    if (e.Force == BattleGlobals.Instance.OpponentPlayer.Force)
                    {
                        if (e.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning && e.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead)
                        {
                            // Any opponent element that is not burning or dead and is inside, or
                            // can still reach, a location prevents surrender.
                            if (IsContributingToVictoryLocation(location, e) || CanContributeMoreToVictoryLocation(location, e))
                            {
                                Debug.Log(e.gameObject.name + " is keeping hope alive!");
                                noContributors = false;
                                break;
                            }
                        }
                    }
                }
            }

            if (noContributors)
            {
                BattleGlobals.Instance.OpponentPlayer.WantsSurrender = true;
            }
        }
    }

    /// <summary>
    /// Only active agents that are ungrouped or lead their group, and are not dead or burning, take
    /// part in overwatch.
    /// </summary>
    public bool IsConsidered(AgentBase agent)
    {
        return agent.gameObject.activeInHierarchy &&
            (agent.Element.Group == null || agent.Element.IsLeader) &&
            agent.Element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead &&
            agent.Element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning;
    }

    void BuildBoundingOverwatchTeams()
    {
        // The first pass clears partners of considered agents wanting overwatch, so teams are
        // rebuilt from scratch every tick.
        foreach (AgentBase agent in agents)
        {
            if (IsConsidered(agent))
            {
                if (agent.WantsBoundingOverwatch)
                {
                    agent.OverwatchPartner = null;
                }
            }
        }

        foreach (AgentBase agent in agents)
        {
            if (IsConsidered(agent))
            {
                if (agent.WantsBoundingOverwatch && agent.OverwatchPartner == null)
                {
                    // Greedy pairing in list order: each unpaired agent takes its nearest unpaired
                    // candidate within 120 units. The link is set both ways so the candidate is
                    // skipped later; agents with no candidate stay unpaired.
                    AgentBase overwatcher = FindNearestOverwatcher(agent, 120.0f);
                    if (overwatcher != null)
                    {
                        agent.OverwatchPartner = overwatcher;
                        overwatcher.OverwatchPartner = agent;
                    }
                }
            }
        }
    }

    AgentBase FindNearestOverwatcher(AgentBase fromAgent, float maxDistance)
    {
        AgentBase nearestOverwatcher = null;
        float nearestDistance = float.MaxValue;

        foreach (AgentBase overwatchCandidate in agents)
        {
            if (overwatchCandidate != fromAgent && IsConsidered(overwatchCandidate))
            {
                if (overwatchCandidate.WantsBoundingOverwatch && overwatchCandidate.OverwatchPartner == null)
                {
                    Vector3 delta = overwatchCandidate.xform.position - fromAgent.xform.position;
                    delta.y = 0.0f;
                    float distance = delta.magnitude;
                    // Both checks are strict, so a candidate exactly 120 units away is excluded,
                    // and on a tie the earlier agent in the list wins.
                    if (distance < nearestDistance && distance < maxDistance)
                    {
                        nearestDistance = distance;
                        nearestOverwatcher = overwatchCandidate;
                    }
                }
            }
        }

        return nearestOverwatcher;
    }
}
