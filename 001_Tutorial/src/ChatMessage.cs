using System;
using System.IO;

/// <summary>
/// A line of chat from one player to the other.
/// </summary>
public class ChatMessage : NetworkMessage
{
    public ChatMessage()
    {
    }

    public UInt16 PlayerId { get; set; }

    public string Text { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.Chat; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(PlayerId);
        writer.Write(Text);
    }

    public override void Read(BinaryReader reader)
    {
        PlayerId = reader.ReadUInt16();
        Text = reader.ReadString();
    }
}
