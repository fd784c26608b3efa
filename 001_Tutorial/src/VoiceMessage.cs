/*
 * Sends a single voice event for a simulation object: the 16-bit id then the voice type as one
 * byte, three bytes in all.
 */
using UnityEngine;
using System;
using System.IO;


public class VoiceMessage : NetworkMessage
{
    public VoiceMessage()
    {

    }

    public VoiceSnapshot.VoiceSnapshotType VoiceSnapshotType { get; set; }

    public int SimulationObjectId { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.VoiceMessage; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((UInt16)SimulationObjectId);
        writer.Write((byte)VoiceSnapshotType);
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        // The byte is cast straight back to the enum, so only types with values 0 to 255
        // round-trip.
        VoiceSnapshotType = (VoiceSnapshot.VoiceSnapshotType)reader.ReadByte();
    }
}
