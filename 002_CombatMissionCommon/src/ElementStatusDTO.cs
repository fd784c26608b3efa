using System;

namespace CombatMissionCommon
{
    [Serializable]
    public class ElementStatusDTO
    {
        public ElementStatusDTO() { }

        /// <summary>
        /// Short waypoint index caps at 32767 waypoints.
        /// </summary>
        public int SimulationObjectId { get;set; }

        public short CurrentWaypointIndex {get;set;}
    }
}
