/// <summary>
/// Вспомогательный класс вычисления контрольной суммы CRC8.
/// </summary>
internal static class Crc8Calculator
{
    /// <summary>
    /// Таблица CRC8 (полином 0xD5).
    /// </summary>
    private static readonly byte[] Crc8EmarinTable = BuildCRC8Table();

    /// <summary>
    /// Вычисление суммы CRC8
    /// </summary>
    /// <param name="info">
    /// Массив байтов.
    /// </param>
    /// <returns>
    /// Сумма CRC8.
    /// </returns>
    public static byte ComputeCrc8(byte[] info)
    {
        // Starts from 0 with no final XOR; null and empty input both give 0.
        byte crc = 0;

        if (info == null || info.Length == 0)
        {
            return crc;
        }

        foreach (byte value in info)
        {
            // One table lookup per byte: for the single byte 0x01 the result is table[0x01] =
            // 0xD5.
            crc = Crc8Calculator.Crc8EmarinTable[crc ^ value];
        }

        return crc;
    }

    /// <summary>
    /// Построение таблицы Crc8
    /// </summary>
    /// <returns>
    /// Таблица Crc8.
    /// </returns>
    private static byte[] BuildCRC8Table()
    {
        byte[] table = new byte[256];

        for (int value = 0; value < 256; value++)
        {
            int cur = value;
            for (int bit = 0; bit < 8; bit++)
            {
                if ((cur & 128) != 0)
                {
                    // 213 is 0xD5. After the shift the high bit leaves the byte, and the cast
                    // below drops it.
                    cur = cur << 1 ^ 213;
                }
                else
                {
                    cur <<= 1;
                }
            }

            // Entry 1 works out as follows: 1 is shifted to 0x80 in seven steps, and the eighth
            // step gives 0x100 ^ 0xD5, which is stored as 0xD5.
            table[value] = (byte)cur;
        }

        return table;
    }
}
