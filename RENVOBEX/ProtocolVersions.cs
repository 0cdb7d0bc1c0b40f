/// <summary>
/// Конастанты установщика для разработки унифицированой версии по активации продкута
/// </summary>
internal sealed class ProtocolVersions
{
    /// <summary>
    /// Поддерживаемые версии механизма управления лицензіями на сервиса управления.
    /// </summary>
    public static int ServiceVersion = 1;

    /// <summary>
    /// Поддерживаемые версии механизма управления лицензіями на сервиса регистраций.
    /// </summary>
    public static int ServerVersion = 1;
}
