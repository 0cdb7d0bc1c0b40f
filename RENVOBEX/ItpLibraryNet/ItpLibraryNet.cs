namespace ItpLibraryNet.Bo
{
    /// <summary>
    /// Платформа, для которой хранятся локальные файлы регистрации.
    /// </summary>
    public enum PlatformType
    {
    }
}

namespace ItpLibraryNet.Bo.Core
{
    /// <summary>
    /// Набор ключей шифрования.
    /// </summary>
    public sealed class SymmetricKey
    {
        public byte[] Key { get; set; }

        public byte[] Vector { get; set; }
    }

    /// <summary>
    /// Тип лицензии.
    /// </summary>
    public sealed class LicenseType
    {
        public int TypeId { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Тип истечения срока действия лицензии.
    /// </summary>
    public enum LicenseExpirationType
    {
    }

    /// <summary>
    /// Краткая информация о версии продукта.
    /// </summary>
    public sealed class PublicProductVersionShort
    {
        public string Version { get; set; }

        public string VersionInternal { get; set; }
    }

    /// <summary>
    /// Настройки подключений к веб-сервисам регистрации и управления.
    /// </summary>
    public sealed class RemoteServices
    {
        public LicenseServer[] LicenseServers { get; set; }

        public LicenseService[] LicenseServices { get; set; }
    }

    /// <summary>
    /// Сервер лицензирования.
    /// </summary>
    public sealed class LicenseServer
    {
        public string Host { get; set; }

        public int Version { get; set; }
    }

    /// <summary>
    /// Сервис лицензирования на сервере.
    /// </summary>
    public sealed class LicenseService
    {
        public string RelativeUrl { get; set; }

        public int Version { get; set; }
    }
}

namespace ItpLibraryNet.Bo.Core.Local
{
    /// <summary>
    /// Локальное описание подключений (сериализуется в конфигурационный файл).
    /// </summary>
    public sealed class LocalRemoteConnections
    {
        public string[] ConnectionLinks { get; set; }
    }
}

namespace ItpLibraryNet.Services
{
    /// <summary>
    /// Базовый класс сервисов генерации кодов регистраций.
    /// </summary>
    internal abstract class OfflineCodeGeneratorBase
    {
    }
}
