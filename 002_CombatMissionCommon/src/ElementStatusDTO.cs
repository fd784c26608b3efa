/*
 * Serializable record pairing a simulation object's id with its current waypoint index.
 */
using System;

namespace CombatMissionCommon
{
    [Serializable]
    public class ElementStatusDTO
    {
        public ElementStatusDTO() { }

        public int SimulationObjectId { get;set; }

        public short CurrentWaypointIndex {get;set;}
    }
}
