using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Every order one player gave in a turn, posted as a whole for asynchronous play. The orders are
/// written bare, without their type byte.
/// </summary>
public class AllTurnOrdersMessage : NetworkMessage
{
    public AllTurnOrdersMessage()
    {
        Orders = new List<OrdersMessage>();
    }

    public List<OrdersMessage> Orders { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.AllTurnOrders; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((UInt16)Orders.Count);
        foreach (var m in Orders)
        {
            m.Write(writer);
        }
    }

    public override void Read(BinaryReader reader)
    {
        var count = reader.ReadUInt16();
        for (int i = 0; i < count; ++i)
        {
            var m = new OrdersMessage();
            m.Read(reader);
            Orders.Add(m);
        }
    }
}
