// Stand-in for the pcProx SDK's class: the reader and its card come from the device file pcprox.txt.
// The reader is attached while the file exists; its one line is "<bits> <id hex>", e.g. "26 0A1B2C",
// and is empty when no card is on the reader.
using System;
using System.IO;

public static class pcProxDLLAPI
{
    private static byte[] _id = new byte[0];

    private static string FilePath => Path.Combine(Environment.GetEnvironmentVariable("DEVICE_STANDINS_DIR") ?? Directory.GetCurrentDirectory(), "pcprox.txt");

    public static int usbConnect()
    {
        return File.Exists(FilePath) ? 1 : 0;
    }

    public static int USBDisconnect()
    {
        return 1;
    }

    /// <summary>Reads the card on the reader and gives its length in bits, 0 when there is none.</summary>
    public static short getActiveID(short bufferSize)
    {
        var parts = File.Exists(FilePath) ? File.ReadAllText(FilePath).Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
        if (parts.Length < 2)
            return 0;
        _id = new byte[parts[1].Length / 2];
        for (var i = 0; i < _id.Length; i++)
            _id[i] = Convert.ToByte(parts[1].Substring(2 * i, 2), 16);
        return short.Parse(parts[0]);
    }

    public static byte getActiveID_byte(short index)
    {
        return index < _id.Length ? _id[index] : (byte)0;
    }
}
