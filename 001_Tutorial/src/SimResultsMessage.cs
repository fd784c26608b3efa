/*
 * Packs the end-of-simulation results into three count-prefixed sections, element statuses,
 * element occupations and victory location states, in a fixed order that Read walks the same way.
 * Besides the lists, it carries the total simulation time from BattleGlobals and the number of
 * turns remaining, embedded in each status entry, and Read writes that time back into
 * BattleGlobals.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using CombatMissionCommon;

public class SimResultsMessage : NetworkMessage
{
    public SimResultsMessage()
    {
        ElementStatuses = new List<ElementStatusDTO>();
        ElementOccupations = new List<ElementOccupationDTO>();
        VictoryLocationStatuses = new List<VictoryLocationStatusDTO>();
    }

    public List<ElementStatusDTO> ElementStatuses { get; set; }
    public List<ElementOccupationDTO> ElementOccupations { get; set; }
    public List<VictoryLocationStatusDTO> VictoryLocationStatuses { get; set; }

    public int NumTurnsRemaining { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.SimResults; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((UInt16)ElementStatuses.Count);
        foreach (var status in ElementStatuses)
        {
            writer.Write((UInt16)status.SimulationObjectId);
            writer.Write((UInt16)status.CurrentWaypointIndex);
            // Each status record repeats the same simulation time and turn count, so with zero
            // statuses neither value is sent.
            writer.Write(BattleGlobals.Instance.SimulationTimeTotal);
            writer.Write(NumTurnsRemaining);
        }

        writer.Write((UInt16)ElementOccupations.Count);
        foreach (var occ in ElementOccupations)
        {
            writer.Write(occ.SimulationObjectId);
            writer.Write(occ.OccupiedVehicleId);
            writer.Write(occ.OccupiedBuildingId);
            writer.Write(occ.IsGroupLeader);
        }

        writer.Write((UInt16)VictoryLocationStatuses.Count);
        foreach (var status in VictoryLocationStatuses)
        {
            writer.Write(status.VictoryLocationId);
            writer.Write((byte)status.CurrentState);
        }
    }

    public override void Read(BinaryReader reader)
    {
        var numStatuses = reader.ReadUInt16();
        for (var i = 0; i < numStatuses; i++)
        {
            var status = new ElementStatusDTO();
            status.SimulationObjectId = reader.ReadUInt16();
            // The waypoint index travels as 16 unsigned bits and is reinterpreted as Int16, so -1
            // written as 65535 comes back as -1.
            status.CurrentWaypointIndex = (Int16)reader.ReadUInt16();
            ElementStatuses.Add(status);
            // Every entry overwrites the global time and NumTurnsRemaining, so after the loop the
            // last entry's values hold; with no entries both keep their earlier values.
            BattleGlobals.Instance.SimulationTimeTotal = reader.ReadSingle();
            NumTurnsRemaining = reader.ReadInt32();
        }

        var numOccupations = reader.ReadUInt16();
        for (var i = 0; i < numOccupations; i++)
        {
            var occ = new ElementOccupationDTO();
            occ.SimulationObjectId = reader.ReadUInt16();
            occ.OccupiedVehicleId = reader.ReadUInt16();
            occ.OccupiedBuildingId = reader.ReadUInt16();
            occ.IsGroupLeader = reader.ReadBoolean();

            ElementOccupations.Add(occ);
        }

        var numVictoryStatuses = reader.ReadUInt16();
        for (var i = 0; i < numVictoryStatuses; i++)
        {
            var status = new VictoryLocationStatusDTO();
            status.VictoryLocationId = reader.ReadUInt16();
            // The state is sent as one byte and cast back to the enum, matching the byte cast in
            // Write.
            status.CurrentState = (VictoryLocation.VictoryState)reader.ReadByte();

            VictoryLocationStatuses.Add(status);
        }
    }
}
