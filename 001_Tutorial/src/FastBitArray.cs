/*
 * Packs booleans eight per byte, with bit index % 8 of byte index / 8 holding each value.
 */
using System;

public class FastBitArray
{
    private byte[] elements;

    public FastBitArray(int length)
    {
        // Rounds up so a partial byte holds the remainder, e.g. length 10 gives (10+7)/8 = 2
        // bytes.
        this.elements = new byte[(length + 7) / 8];
    }

    public void Clear()
    {
        Array.Clear(elements, 0, this.elements.Length);
    }

    public bool this[int index]
    {
        get
        {
            int elementIndex = index / 8;
            int subIndex = index % 8;

            return (elements[elementIndex] & (1 << subIndex)) > 0;
        }
        set
        {
            int elementIndex = index / 8;
            int subIndex = index % 8;

            if (value)
            {
                elements[elementIndex] |= (byte) (1 << subIndex);
            }
            else
            {
                // 255 minus the bit gives a mask clearing only that bit, e.g. index 10 uses byte 1
                // with mask 251.
                elements[elementIndex] &= (byte) (255 - (1 << subIndex));
            }
        }
    }
}
