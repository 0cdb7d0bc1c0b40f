/// <summary>
/// Определяет работу с конфигурационным файлом для подключения к веб-сервисам конкретной платформы.
/// </summary>
internal sealed class RemoteConnectionsFile : ConnectionStoreBase
{
    /// <summary>
    /// Обрабатывает конструирование объекта.
    /// </summary>
    /// <param name="platformType">
    /// Платформа, для которой получается путь к конфигурационному файлу.
    /// </param>
    /// <param name="productFamilyId">
    /// Идентификатор семейства продуктов, для которого получается путь к конфигурационному файлу.
    /// </param>
    public RemoteConnectionsFile(ItpLibraryNet.Bo.PlatformType platformType, System.Guid productFamilyId)
    {
        // The directory depends on both the platform and the product family, so each pair gets its
        // own connections file.
        string path = StoragePaths.GetFolder(platformType, productFamilyId);
        this.SetPath(System.IO.Path.Combine(path, StorageFileNames.RemoteConnections()));
    }

    /// <summary>
    /// Десериализатор конфигурационного файла.
    /// </summary>
    private static readonly System.Xml.Serialization.XmlSerializer xmlSerializer = System.Xml.Serialization.XmlSerializer.FromTypes(new System.Type[] { typeof(ItpLibraryNet.Bo.Core.Local.LocalRemoteConnections) })[0];

    /// <summary>
    /// Запись настроек подключений в конфигурационный файл локальной регистрации.
    /// </summary>
    /// <param name="symmetricKey">
    /// Набор ключей шифрования.
    /// </param>
    /// <param name="remoteServices">
    /// Настройки подключений к веб-сервисам регистрации и управления.
    /// </param>
    /// <returns>
    /// <c>true</c> если запись прошла успешно, <c>false</c> в противном случае.
    /// </returns>
    public bool SaveRemoteConnections(ItpLibraryNet.Bo.Core.SymmetricKey symmetricKey, ItpLibraryNet.Bo.Core.RemoteServices remoteServices)
    {
        // Only servers and services of the supported protocol versions reach the list; see the two
        // filters below.
        ItpLibraryNet.Bo.Core.Local.LocalRemoteConnections localRemoteConnections = RemoteConnectionsFile.BuildConnections(remoteServices);
        // The order is randomised before writing, so clients that read the file do not all try the
        // same server first.
        localRemoteConnections = this.ShuffleRemoteServices(localRemoteConnections);
        // The base class serialises the object and encrypts it with the given key; the same key is
        // needed to read it back.
        return this.Save(RemoteConnectionsFile.xmlSerializer, symmetricKey, localRemoteConnections);
    }

    /// <summary>
    /// Чтение настроек подключений из конфигурационного файла локальной регистрации.
    /// </summary>
    /// <param name="symmetricKey">
    /// Набор ключей шифрования.
    /// </param>
    /// <param name="localRemoteConnections">
    /// Настройки подключений к веб-сервисам регистрации и управления.
    /// </param>
    /// <returns>
    /// <c>true</c> если чтение прошло успешно, <c>false</c> в противном случае.
    /// </returns>
    public bool TryLoadRemoteConnections(ItpLibraryNet.Bo.Core.SymmetricKey symmetricKey, out ItpLibraryNet.Bo.Core.Local.LocalRemoteConnections localRemoteConnections)
    {
        // The out value stays null on every failure path, so callers must check the result before
        // using it.
        localRemoteConnections = null;
        object obj;
        if (!this.TryLoad(RemoteConnectionsFile.xmlSerializer, symmetricKey, out obj))
        {
            return false;
        }
        // The cast holds because the serializer is built for this type alone.
        localRemoteConnections = (ItpLibraryNet.Bo.Core.Local.LocalRemoteConnections)obj;
        return true;
    }

    /// <summary>
    /// Перемешивает подключения внутри описания локального подключения (нет смысла обращаться к службам регистрации и управления в соответствии со списком).
    /// </summary>
    /// <param name="localRemoteConnections">
    /// Локальное описание подключения.
    /// </param>
    /// <returns>
    /// Перемешанное описание локального подключения.
    /// </returns>
    private ItpLibraryNet.Bo.Core.Local.LocalRemoteConnections ShuffleRemoteServices(ItpLibraryNet.Bo.Core.Local.LocalRemoteConnections localRemoteConnections)
    {
        // A new Random is made per call and seeded from the clock, so two saves in quick
        // succession can produce the same order.
        System.Random random = new System.Random();
        System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>(localRemoteConnections.ConnectionLinks);
        // Fisher-Yates shuffle: each index from the end swaps with a random index from 0 up to
        // itself, so every order is equally likely. An empty or one-element list is returned
        // unchanged.
        for (int index = list.Count - 1; index > 0; index--)
        {
            int other = random.Next(index + 1);
            string temp = list[index];
            list[index] = list[other];
            list[other] = temp;
        }
        // A new object is returned and the input is left as it was.
        return
            new ItpLibraryNet.Bo.Core.Local.LocalRemoteConnections
                {
                    ConnectionLinks = list.ToArray()
                };
    }

    /// <summary>
    /// Получает локальное представление подключения.
    /// </summary>
    /// <param name="remoteServices">
    /// Описание подключения локальной регистраци к локальным подключениям.
    /// </param>
    /// <returns>
    /// Локальное описание подключения.
    /// </returns>
    public static ItpLibraryNet.Bo.Core.Local.LocalRemoteConnections BuildConnections(ItpLibraryNet.Bo.Core.RemoteServices remoteServices)
    {
        // With no server or no service of a supported version the result is an empty link list,
        // not an error.
        var licenseServers = ConvertLicenseServersToLocal(remoteServices.LicenseServers);
        ItpLibraryNet.Bo.Core.LicenseService[] licenseServices = ConvertLicenseServicesToLocal(remoteServices.LicenseServices);

        System.Collections.Generic.List<string> patterns = new System.Collections.Generic.List<string>();
        foreach (var licenseServer in licenseServers)
        {
            // Every supported server is paired with every supported service: 2 servers and 3
            // services give 6 links.
            patterns.AddRange(RemoteConnectionsFile.ConvertLicenseServerToLocal(licenseServer, licenseServices));
        }

        var localRemoteConnections =
            new ItpLibraryNet.Bo.Core.Local.LocalRemoteConnections
                {
                    ConnectionLinks = patterns.ToArray()
                };

        return localRemoteConnections;
    }

    /// <summary>
    /// Получает серверы лицензирования поддерживаемой версии (в локальную регистрацию записываются только они).
    /// </summary>
    /// <param name="licenseServers">
    /// Колекция всех доступных серверов лицензирования.
    /// </param>
    /// <returns>
    /// Колекция серверов лицензирования поддерживаемой версии.
    /// </returns>
    private static System.Collections.Generic.IEnumerable<ItpLibraryNet.Bo.Core.LicenseServer> ConvertLicenseServersToLocal(System.Collections.Generic.IEnumerable<ItpLibraryNet.Bo.Core.LicenseServer> licenseServers)
    {
        System.Collections.Generic.List<ItpLibraryNet.Bo.Core.LicenseServer> list = new System.Collections.Generic.List<ItpLibraryNet.Bo.Core.LicenseServer>(licenseServers);
        // Servers whose version differs from the supported one are dropped.
        return list.FindAll(a => a.Version == ProtocolVersions.ServerVersion).ToArray();
    }

    /// <summary>
    /// Получает сервисы лицензирования поддерживаемой версии (в локальную регистрацию записываются только они).
    /// </summary>
    /// <param name="licenseServices">
    /// Колекция всех доступных сервисов лицензирования.
    /// </param>
    /// <returns>
    /// Колекция сервисов лицензирования поддерживаемой версии.
    /// </returns>
    private static ItpLibraryNet.Bo.Core.LicenseService[] ConvertLicenseServicesToLocal(System.Collections.Generic.IEnumerable<ItpLibraryNet.Bo.Core.LicenseService> licenseServices)
    {
        System.Collections.Generic.List<ItpLibraryNet.Bo.Core.LicenseService> list = new System.Collections.Generic.List<ItpLibraryNet.Bo.Core.LicenseService>(licenseServices);
        // Services are filtered against their own version number, which is kept separately from
        // the server version.
        return list.FindAll(a => a.Version == ProtocolVersions.ServiceVersion).ToArray();
    }

    /// <summary>
    /// Конвертация описания подключения локальной регистраци к локальным подключениям.
    /// </summary>
    /// <param name="licenseServer">
    /// Локальный адрес сервера лицензирования для подключений веб-сервисов регистрации и управления.
    /// </param>
    /// <param name="licenseServices">
    /// Сервисы лицензирования для подключений веб-сервисов регистрации и управления.
    /// </param>
    /// <returns>
    /// Локальное описание подключения.
    /// </returns>
    private static System.Collections.Generic.IEnumerable<string> ConvertLicenseServerToLocal(ItpLibraryNet.Bo.Core.LicenseServer licenseServer, System.Collections.Generic.IEnumerable<ItpLibraryNet.Bo.Core.LicenseService> licenseServices)
    {
        System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
        foreach (var licenseService in licenseServices)
        {
            // Host and relative URL are joined without a separator, so one of the two must carry
            // the slash.
            list.Add(licenseServer.Host + licenseService.RelativeUrl);
        }

        return list.ToArray();
    }
}
