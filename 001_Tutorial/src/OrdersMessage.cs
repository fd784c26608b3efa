/*
 * Defines a single-order message for one simulation object, with its target, location, order type,
 * issuing player, sequence number, destinations and pause time. Write emits the fixed-size fields
 * in declaration order, taking 30 bytes: three ushorts, three floats, two bytes, three ushorts and
 * one float. Read must consume them in that same order, because the layout has no tags or lengths.
 * ToString renders every field plus MessageType for logging.
 */
using System.IO;

public class OrdersMessage : NetworkMessage
{
    public OrdersMessage()
    {
    }

    public ushort SimulationObjectId
    {
        get;
        set;
    }
    public ushort TargetSimulationObjectId
    {
        get;
        set;
    }
    public ushort TargetBuildingId
    {
        get;
        set;
    }
    public float LocationX
    {
        get;
        set;
    }
    public float LocationY
    {
        get;
        set;
    }
    public float LocationZ
    {
        get;
        set;
    }
    public byte OrderType
    {
        get;
        set;
    }
    public byte PlayerId
    {
        get;
        set;
    }
    public ushort Sequence
    {
        get;
        set;
    }
    public ushort DestinationBuildingId
    {
        get;
        set;
    }
    public ushort DestinationVehicleId
    {
        get;
        set;
    }
    public float PauseTime
    {
        get;
        set;
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.Orders; }
    }

    public override void Write(BinaryWriter writer)
    {
        // The order of these writes is the wire format. Changing it or inserting a field requires
        // the same change in Read.
        writer.Write(SimulationObjectId);
        writer.Write(TargetSimulationObjectId);
        writer.Write(TargetBuildingId);
        writer.Write(LocationX);
        writer.Write(LocationY);
        writer.Write(LocationZ);
        writer.Write(OrderType);
        writer.Write(PlayerId);
        writer.Write(Sequence);
        writer.Write(DestinationBuildingId);
        writer.Write(DestinationVehicleId);
        writer.Write(PauseTime);
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        TargetSimulationObjectId = reader.ReadUInt16();
        TargetBuildingId = reader.ReadUInt16();
        LocationX = reader.ReadSingle();
        LocationY = reader.ReadSingle();
        LocationZ = reader.ReadSingle();
        OrderType = reader.ReadByte();
        PlayerId = reader.ReadByte();
        Sequence = reader.ReadUInt16();
        DestinationBuildingId = reader.ReadUInt16();
        DestinationVehicleId = reader.ReadUInt16();
        PauseTime = reader.ReadSingle();
    }
    
    /// <summary>
    /// Positional placeholders 0 to 12 map one-to-one onto the argument list that follows.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[OrdersMessage: SimulationObjectId={0}, TargetSimulationObjectId={1}, TargetBuildingId={2}, LocationX={3}, LocationY={4}, LocationZ={5}, OrderType={6}, PlayerId={7}, Sequence={8}, DestinationBuildingId={9}, DestinationVehicleId={10}, PauseTime={11}, MessageType={12}]", SimulationObjectId, TargetSimulationObjectId, TargetBuildingId, LocationX, LocationY, LocationZ, OrderType, PlayerId, Sequence, DestinationBuildingId, DestinationVehicleId, PauseTime, MessageType);
    }
}
