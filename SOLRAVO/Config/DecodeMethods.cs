/// <summary>
/// Send and decode scripts run by CSScriptHelper for SerialProtocolDataProc and CANProtocolDataProc.
/// </summary>
public class SendMethods
{
    /// <summary>
    /// Read request: id, function, start address and register count as big-endian words; the caller appends the CRC.
    /// </summary>
    public byte[] GetReadData(byte id, ushort funcCode, ushort startAddr, ushort dataLen, bool? bigEnd, bool? addCRC)
    {
        return new byte[] { id, (byte)funcCode, (byte)(startAddr >> 8), (byte)startAddr, (byte)(dataLen >> 8), (byte)dataLen };
    }
}

public class DecodeMethods
{
    /// <summary>
    /// A number from dataLen bytes at offSetAddr (big-endian when bigEnd), plus offSet, times ratio.
    /// </summary>
    public decimal GetValue(byte[] data, ushort offSetAddr, ushort dataLen, short? offSet, float? ratio, bool bigEnd)
    {
        long value = 0;
        for (int i = 0; i < dataLen; i++)
        {
            value |= (long)data[offSetAddr + i] << (8 * (bigEnd ? dataLen - 1 - i : i));
        }
        return (value + (offSet ?? 0)) * (decimal)(ratio ?? 1);
    }

    /// <summary>
    /// True when the number at offSetAddr is not 0.
    /// </summary>
    public bool GetFlag(byte[] data, ushort offSetAddr, ushort dataLen, short? offSet, float? ratio, bool bigEnd)
    {
        return GetValue(data, offSetAddr, dataLen, 0, 1, bigEnd) != 0;
    }
}
