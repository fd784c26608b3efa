/*
 * Turns a raw byte stream into discrete messages, each framed by a 4-byte big-endian length
 * prefix, and builds such frames for sending. Receive appends incoming bytes to a fixed receive
 * buffer, then ParseMessages raises OnMessageReceived once for each complete frame. Leftover
 * partial bytes are shifted to the front of the buffer to wait for more data. A frame length or
 * incoming chunk that cannot fit resets the buffer and throws.
 */
using System;
using System.IO;

public class NetworkMessageBuffer
{
    /// <summary>
    /// The handler gets the shared copyBuffer. Only its first bytes, as many as the frame's length,
    /// are valid, and the next frame overwrites them, so the handler must consume the payload
    /// before returning.
    /// </summary>
    public event Action<byte[]> OnMessageReceived;

    private byte[] buffer;
    private uint bufferPos;

    private byte[] copyBuffer;

    public NetworkMessageBuffer()
    {
        // The receive buffer is 4 MiB (4,194,304 bytes). copyBuffer has the same size so it can
        // hold any payload or any leftover tail.
        buffer = new byte[1024 * 1024 * 4];
        copyBuffer = new byte[buffer.Length];
    }

    public void Receive(byte[] incoming, uint length)
    {
        if (incoming == null)
        {
            throw new ArgumentNullException("incoming");
        }
        if (length > (uint)incoming.Length)
        {
            throw new ArgumentOutOfRangeException("length");
        }
        // On overflow the position is reset, so any buffered partial frame is discarded before the
        // exception propagates.
        if (length > (uint)buffer.Length - bufferPos)
        {
            bufferPos = 0;
            throw new InvalidDataException("Incoming data exceeds the receive buffer capacity.");
        }
        Array.Copy(incoming, 0, buffer, bufferPos, length);
        bufferPos += length;
        ParseMessages();
    }

    public byte[] BuildNetworkMessageBuffer(NetworkMessage msg)
    {
        byte[] messageSend = null;
        byte[] msgData = msg.Serialize();
        using (MemoryStream stream = new MemoryStream())
        using (BinaryWriter bw = new BinaryWriter(stream))
        {
            // The length is written most significant byte first. For example, a 300-byte payload
            // (0x0000012C) gets the prefix bytes 00 00 01 2C, followed by the 300 payload bytes.
            uint length = (uint)msgData.Length;
            bw.Write((byte)((length & 0xff000000) >> 24));
            bw.Write((byte)((length & 0x00ff0000) >> 16));
            bw.Write((byte)((length & 0x0000ff00) >> 8));
            bw.Write((byte)(length & 0x000000ff));
            foreach (byte b in msgData)
            {
                bw.Write(b);
            }
            messageSend = stream.ToArray();
        }
        return messageSend;
    }

    private void ParseMessages()
    {
        // Frames are scanned from the start of the buffer. pos marks the first byte not yet
        // consumed.
        uint pos = 0;
        while (pos + 4 < bufferPos)
        {
            uint length = ((uint)buffer[pos + 0] << 24) + ((uint)buffer[pos + 1] << 16) +
                          ((uint)buffer[pos + 2] << 8) + ((uint)buffer[pos + 3]);
            // A frame that could not fit even into an empty buffer can never complete, so the
            // buffer is reset and the stream is rejected.
            if (length > (uint)buffer.Length - 4)
            {
                bufferPos = 0;
                throw new InvalidDataException("Message length exceeds the receive buffer capacity.");
            }
            // The frame is dispatched only when its full payload has arrived. Otherwise the loop
            // stops and waits for the next Receive.
            if (pos + length + 4 <= bufferPos)
            {
                Array.Copy(buffer, pos + 4, copyBuffer, 0, length);
                OnMessageReceived(copyBuffer);
                pos += length + 4;
            }
            else
            {
                break;
            }
        }
        // This moves the unconsumed tail to the front by way of copyBuffer. For example, with
        // bufferPos 10 and one 3-byte frame consumed (pos 7), the 3 leftover bytes move to index 0
        // and bufferPos becomes 3.
        uint copyLength = (uint)(buffer.Length - pos);
        Array.Copy(buffer, pos, copyBuffer, 0, copyLength);
        Array.Copy(copyBuffer, 0, buffer, 0, copyLength);
        bufferPos -= pos;
    }
}
