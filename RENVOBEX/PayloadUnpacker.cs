/// <summary>
/// Распаковка расшифрованных данных.
/// </summary>
internal static class PayloadUnpacker
{
    /// <summary>
    /// Распаковывает данные, сжатые GZip.
    /// </summary>
    /// <param name="packedBytes">
    /// Сжатые данные.
    /// </param>
    /// <param name="unpackedBytes">
    /// Распакованные данные.
    /// </param>
    public static void mu(byte[] packedBytes, out byte[] unpackedBytes)
    {
        using (System.IO.MemoryStream input = new System.IO.MemoryStream(packedBytes))
        using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress))
        using (System.IO.MemoryStream output = new System.IO.MemoryStream())
        {
            gzip.CopyTo(output);
            unpackedBytes = output.ToArray();
        }
    }
}
