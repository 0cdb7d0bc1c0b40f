/// <summary>
/// Зашифрованный файл с сериализованным объектом.
/// </summary>
internal class ConnectionStoreBase : SymmetricCipherBase
{
    /// <summary>
    /// Путь к файлу.
    /// </summary>
    private string path;

    /// <summary>
    /// Устанавливает путь к файлу.
    /// </summary>
    /// <param name="path">
    /// Путь к файлу.
    /// </param>
    protected void SetPath(string path)
    {
        this.path = path;
    }

    /// <summary>
    /// Сериализует объект, шифрует его и записывает в файл.
    /// </summary>
    /// <returns>
    /// <c>true</c> если запись прошла успешно, <c>false</c> в противном случае.
    /// </returns>
    protected bool Save(System.Xml.Serialization.XmlSerializer serializer, ItpLibraryNet.Bo.Core.SymmetricKey symmetricKey, object value)
    {
        try
        {
            System.IO.MemoryStream plain = new System.IO.MemoryStream();
            serializer.Serialize(plain, value);
            this.SetSymmetricKey(symmetricKey);
            using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
            {
                System.IO.File.WriteAllBytes(this.path, this.TransformBytes(plain.ToArray(), aes.CreateEncryptor(symmetricKey.Key, symmetricKey.Vector)));
            }
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Читает файл, расшифровывает и десериализует объект.
    /// </summary>
    /// <returns>
    /// <c>true</c> если чтение прошло успешно, <c>false</c> в противном случае (нет файла, другой ключ, повреждённые данные).
    /// </returns>
    protected bool TryLoad(System.Xml.Serialization.XmlSerializer serializer, ItpLibraryNet.Bo.Core.SymmetricKey symmetricKey, out object value)
    {
        value = null;
        try
        {
            byte[] plain = new AesDecryptor(symmetricKey).afc(System.IO.File.ReadAllBytes(this.path));
            value = serializer.Deserialize(new System.IO.MemoryStream(plain));
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }
}
