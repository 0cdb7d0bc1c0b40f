/// <summary>
/// Расшифровка данных алгоритмом AES набором ключей шифрования.
/// </summary>
internal sealed class AesDecryptor : SymmetricCipherBase
{
    /// <summary>
    /// Инициализирует новый объект <see cref="AesDecryptor" />.
    /// </summary>
    /// <param name="symmetricKey">
    /// Набор ключей шифрования.
    /// </param>
    public AesDecryptor(ItpLibraryNet.Bo.Core.SymmetricKey symmetricKey)
    {
        this.SetSymmetricKey(symmetricKey);
    }

    /// <summary>
    /// Расшифровывает массив байтов.
    /// </summary>
    /// <param name="cryptedBytes">
    /// Зашифрованные данные.
    /// </param>
    /// <returns>
    /// Расшифрованные данные.
    /// </returns>
    public byte[] afc(byte[] cryptedBytes)
    {
        using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
        {
            return this.TransformBytes(cryptedBytes, aes.CreateDecryptor(this.GetSymmetricKey().Key, this.GetSymmetricKey().Vector));
        }
    }
}
