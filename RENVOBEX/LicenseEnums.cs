/// <summary>
/// Состояние лицензии.
/// </summary>
internal enum LicenseStatus
{
}

/// <summary>
/// Режим подписки.
/// </summary>
internal enum SubscriptionMode
{
}
