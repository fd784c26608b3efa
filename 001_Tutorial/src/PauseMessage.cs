/*
 * Defines a message carrying a pause notice as a single length-prefixed string.
 */
using System.IO;

public class PauseMessage : NetworkMessage
{
    public PauseMessage()
    {
        // The default text is the localized "HasPaused" format filled with the local player's
        // nickname. This requires both singletons to be ready whenever an instance is constructed,
        // even one built only to receive; Read then replaces the text with the sender's.
        Text = string.Format(LocalizationManager.Instance.GetString("HasPaused"), BattleGlobals.Instance.LocalPlayer.Nickname);
    }

    public string Text
    {
        get;
        set;
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.Pause; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(Text);
    }

    public override void Read(BinaryReader reader)
    {
        Text = reader.ReadString();
    }
}
