using System.IO;

/// <summary>
/// The after-action report the host sends to the other player, written from the receiver's side:
/// blue is the receiver's force.
/// </summary>
public class AARMessage : NetworkMessage
{
    public AARMessage()
    {
    }

    public float BlueScore { get; set; }

    public float RedScore { get; set; }

    public string SummaryText { get; set; }

    public string BlueObjectiveDetailText { get; set; }

    public string RedObjectiveDetailText { get; set; }

    public string BlueCasualtiesText { get; set; }

    public string RedCasualtiesText { get; set; }

    public string BlueTanksLostText { get; set; }

    public string RedTanksLostText { get; set; }

    public string BlueVehiclesLostText { get; set; }

    public string RedVehiclesLostText { get; set; }

    public string BlueRoundsFiredText { get; set; }

    public string RedRoundsFiredText { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.AAR; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(BlueScore);
        writer.Write(RedScore);
        writer.Write(SummaryText ?? string.Empty);
        writer.Write(BlueObjectiveDetailText ?? string.Empty);
        writer.Write(RedObjectiveDetailText ?? string.Empty);
        writer.Write(BlueCasualtiesText ?? string.Empty);
        writer.Write(RedCasualtiesText ?? string.Empty);
        writer.Write(BlueTanksLostText ?? string.Empty);
        writer.Write(RedTanksLostText ?? string.Empty);
        writer.Write(BlueVehiclesLostText ?? string.Empty);
        writer.Write(RedVehiclesLostText ?? string.Empty);
        writer.Write(BlueRoundsFiredText ?? string.Empty);
        writer.Write(RedRoundsFiredText ?? string.Empty);
    }

    public override void Read(BinaryReader reader)
    {
        BlueScore = reader.ReadSingle();
        RedScore = reader.ReadSingle();
        SummaryText = reader.ReadString();
        BlueObjectiveDetailText = reader.ReadString();
        RedObjectiveDetailText = reader.ReadString();
        BlueCasualtiesText = reader.ReadString();
        RedCasualtiesText = reader.ReadString();
        BlueTanksLostText = reader.ReadString();
        RedTanksLostText = reader.ReadString();
        BlueVehiclesLostText = reader.ReadString();
        RedVehiclesLostText = reader.ReadString();
        BlueRoundsFiredText = reader.ReadString();
        RedRoundsFiredText = reader.ReadString();
    }
}
