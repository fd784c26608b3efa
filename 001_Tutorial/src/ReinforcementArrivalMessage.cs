/*
 * Defines a message listing the simulation objects that arrive as reinforcements. It is serialized
 * as a 4-byte count followed by 2 bytes per id, so three ids take 4 + 6 = 10 bytes.
 */
using System.Collections.Generic;
using System.IO;

public class ReinforcementArrivalMessage : NetworkMessage
{
    public ReinforcementArrivalMessage()
    {
        SimulationObjectIds = new List<ushort>();
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.ReinforcementArrivalMessage; }
    }

    public List<ushort> SimulationObjectIds
    {
        get;
        set;
    }

    public override void Write(BinaryWriter writer)
    {
        // Count is an int, so it is written with the Int32 overload, which Read mirrors with
        // ReadInt32.
        writer.Write(SimulationObjectIds.Count);
        foreach (var simulationObjectId in SimulationObjectIds)
        {
            writer.Write(simulationObjectId);
        }
    }

    public override void Read(BinaryReader reader)
    {
        // Ids are appended to the existing list, so Read expects a fresh instance.
        int numObjectIds = reader.ReadInt32();
        for (int i = 0; i < numObjectIds; ++i)
        {
            SimulationObjectIds.Add(reader.ReadUInt16());
        }
    }
}
