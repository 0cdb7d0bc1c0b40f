/// <summary>
/// Определяет работу с набором ключей шифрования.
/// </summary>
internal class SymmetricCipherBase
{
    /// <summary>
    /// Набор ключей шифрования.
    /// </summary>
    private ItpLibraryNet.Bo.Core.SymmetricKey symmetricKey;

    /// <summary>
    /// Инициализирует новый объект <see cref="SymmetricCipherBase" />.
    /// </summary>
    protected SymmetricCipherBase()
    {
    }

    /// <summary>
    /// Инициализирует новый объект <see cref="SymmetricCipherBase" />.
    /// </summary>
    /// <param name="key">
    /// Ключ шифрования.
    /// </param>
    /// <param name="vector">
    /// Вектор ключа шифрования.
    /// </param>
    public SymmetricCipherBase(byte[] key, byte[] vector)
    {
        // The arrays are kept by reference, not copied, so later changes to them change the key.
        this.SetSymmetricKey(
            new ItpLibraryNet.Bo.Core.SymmetricKey
                {
                    Key = key, 
                    Vector = vector
                });
    }

    /// <summary>
    /// Получает набор ключей шифрования.
    /// </summary>
    /// <returns>
    /// Набор ключей шифрования.
    /// </returns>
    public ItpLibraryNet.Bo.Core.SymmetricKey GetSymmetricKey()
    {
        return this.symmetricKey;
    }

    /// <summary>
    /// Запись набора ключей шифрования.
    /// </summary>
    /// <param name="symmetricKey">
    /// Набор ключей шифрования.
    /// </param>
    protected void SetSymmetricKey(ItpLibraryNet.Bo.Core.SymmetricKey symmetricKey)
    {
        this.symmetricKey = symmetricKey;
    }

    /// <summary>
    /// Выполняет преобразование массива байтов в новый массив.
    /// </summary>
    /// <param name="inputBytes">
    /// Массив данных.
    /// </param>
    /// <param name="encodingTransform">
    /// Объект реализующий преобразование.
    /// </param>
    /// <returns>
    /// Преобразованные данные.
    /// </returns>
    protected byte[] TransformBytes(byte[] inputBytes, System.Security.Cryptography.ICryptoTransform encodingTransform)
    {
        System.IO.MemoryStream mstream = new System.IO.MemoryStream();
        using (mstream)
        {
            // The transform chooses the direction: an encryptor gives cipher text, a decryptor
            // gives plain text.
            System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(mstream, encodingTransform, System.Security.Cryptography.CryptoStreamMode.Write);
            cryptoStream.Write(inputBytes, 0, inputBytes.Length);
            // FlushFinalBlock writes the last padded block; without it the output would be cut
            // short, and a decryptor reports bad padding here.
            cryptoStream.FlushFinalBlock();
            mstream.Position = 0;
            // ToArray copies the whole buffer no matter where Position is.
            byte[] returnByteArray = mstream.ToArray();
            mstream.Close();
            cryptoStream.Close();
            return returnByteArray;
        }
    }
}
