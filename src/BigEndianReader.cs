/*
 * Reads big-endian ints, doubles and booleans off the front of a byte array, replacing the
 * caller's array with what remains so that successive calls step through a message; one helper
 * reverses an int's byte order.
 */
using System;
using System.Linq;

public static class BigEndianReader
{
    public static int readInt(ref byte[] buffer)
    {
        byte[] integerInBytes = buffer.Take(4).ToArray();
        buffer = buffer.Skip(4).ToArray();
        return integerInBytes[0] << 24 | integerInBytes[1] << 16 | integerInBytes[2] << 8 | integerInBytes[3];
    }
    public static double readDouble(ref byte[] buffer)
    {
        byte[] doubleInBytes = buffer.Take(8).ToArray();
        buffer = buffer.Skip(8).ToArray();
        // BitConverter reads bytes in host order, so this reversal assumes a little-endian host.
        Array.Reverse(doubleInBytes);
        return BitConverter.ToDouble(doubleInBytes, 0);
    }
    public static bool readBool(ref byte[] buffer)
    {
        byte[] boolInBytes = buffer.Take(1).ToArray();
        buffer = buffer.Skip(1).ToArray();
        return boolInBytes[0] != 0;
    }
	
	public static int SwapEndianness(int value)
	{
        var b1 = (value >> 0) & 0xff;
        var b2 = (value >> 8) & 0xff;
        var b3 = (value >> 16) & 0xff;
        var b4 = (value >> 24) & 0xff;

        return b1 << 24 | b2 << 16 | b3 << 8 | b4 << 0;
	}
}
