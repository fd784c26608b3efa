using System.IO;

/// <summary>
/// How far the host has got with calculating the turn, from 0 to 1.
/// </summary>
public class CalculationMessage : NetworkMessage
{
    public CalculationMessage()
    {
    }

    public float Progress { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.Calculation; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(Progress);
    }

    public override void Read(BinaryReader reader)
    {
        Progress = reader.ReadSingle();
    }
}
