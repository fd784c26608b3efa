/*
 * Serializable record pairing a simulation object's ushort id with occupied vehicle and building
 * ids and a group-leader flag.
 */
using System;

namespace CombatMissionCommon
{
    [Serializable]
    public class ElementOccupationDTO
    {
        public ElementOccupationDTO() { }

        public ushort SimulationObjectId { get;set; }

        public ushort OccupiedVehicleId { get;set; }

        public ushort OccupiedBuildingId { get;set; }

        public bool IsGroupLeader { get;set; }
    }
}
