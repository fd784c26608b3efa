/*
 * Carries the after-action report as two scores and eleven preformatted texts, turned into bytes
 * by Write and back by Read. Neither method writes a field count or any names, so the payload is
 * only readable when both ends keep the same field order.
 */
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

    /// <summary>
    /// Reports AAR as this message's type, telling it apart from the other NetworkMessage kinds.
    /// </summary>
    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.AAR; }
    }

    /// <summary>
    /// Writes each score as a 4-byte float, then each text with a length prefix. BinaryWriter.Write
    /// throws on a null string, so every text property must be set first, even if only to empty.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        writer.Write(BlueScore);
        writer.Write(RedScore);
        writer.Write(SummaryText);
        writer.Write(BlueObjectiveDetailText);
        writer.Write(RedObjectiveDetailText);
        writer.Write(BlueCasualtiesText);
        writer.Write(RedCasualtiesText);
        writer.Write(BlueTanksLostText);
        writer.Write(RedTanksLostText);
        writer.Write(BlueVehiclesLostText);
        writer.Write(RedVehiclesLostText);
        writer.Write(BlueRoundsFiredText);
        writer.Write(RedRoundsFiredText);
    }

    /// <summary>
    /// Reads in exactly Write's order; swapping two string lines here or in Write would silently
    /// put one text into another field.
    /// </summary>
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
