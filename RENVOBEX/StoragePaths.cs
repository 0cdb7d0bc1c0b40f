/// <summary>
/// Пути локальных файлов регистрации.
/// </summary>
internal static class StoragePaths
{
    /// <summary>
    /// Получает папку файлов платформы и семейства продуктов; создаёт её, если её нет.
    /// </summary>
    public static string GetFolder(ItpLibraryNet.Bo.PlatformType platformType, System.Guid productFamilyId)
    {
        string path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ItpLibraryNet", platformType.ToString(), productFamilyId.ToString());
        System.IO.Directory.CreateDirectory(path);
        return path;
    }
}

/// <summary>
/// Имена локальных файлов регистрации.
/// </summary>
internal static class StorageFileNames
{
    /// <summary>
    /// Имя файла настроек подключений.
    /// </summary>
    public static string RemoteConnections()
    {
        return "RemoteConnections.dat";
    }
}
