using System.IO;

/// <summary>
/// Every order one player gave in a turn, posted as a whole for asynchronous play.
/// </summary>
public class AllTurnOrdersMessage : NetworkMessage
{
    public AllTurnOrdersMessage()
    {
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.AllTurnOrders; }
    }

    public override void Write(BinaryWriter writer)
    {
    }

    public override void Read(BinaryReader reader)
    {
    }
}
