/// <summary>
/// Содержит сведения о лицензии продукта.
/// </summary>
internal sealed class LicenseRecord
{
    /// <summary>
    /// Идентификатор лицензии.
    /// </summary>
    private System.Guid licenseId;

    /// <summary>
    /// Идентификатор продукта.
    /// </summary>
    private System.Guid productId;

    /// <summary>
    /// Идентификатор сервера.
    /// </summary>
    private System.Guid serverId;

    /// <summary>
    /// Дата выдачи.
    /// </summary>
    private System.DateTime issueDate;

    /// <summary>
    /// Тип лицензии.
    /// </summary>
    private ItpLibraryNet.Bo.Core.LicenseType licenseType;

    /// <summary>
    /// Базовый тип лицензии.
    /// </summary>
    private ItpLibraryNet.Bo.Core.LicenseType baseLicenseType;

    /// <summary>
    /// Тип истечения срока действия.
    /// </summary>
    private ItpLibraryNet.Bo.Core.LicenseExpirationType expirationType;

    /// <summary>
    /// Количество.
    /// </summary>
    private int quantity;

    /// <summary>
    /// Максимальное количество пользователей.
    /// </summary>
    private int maxUsers;

    /// <summary>
    /// Дата окончания срока действия.
    /// </summary>
    private System.Nullable<System.DateTime> expirationDate;

    /// <summary>
    /// Состояние лицензии.
    /// </summary>
    private LicenseStatus status;

    /// <summary>
    /// Количество активаций
    /// </summary>
    private int activationCount;

    /// <summary>
    /// Максимальное количество активаций.
    /// </summary>
    private int maxActivations;

    /// <summary>
    /// Дата последней активации.
    /// </summary>
    private System.Nullable<System.DateTime> lastActivationDate;

    /// <summary>
    /// Информация о версии продукта
    /// </summary>
    private ItpLibraryNet.Bo.Core.PublicProductVersionShort productVersion;

    /// <summary>
    /// Признак пробной лицензии.
    /// </summary>
    private bool isTrial;

    /// <summary>
    /// Дата окончания обслуживания.
    /// </summary>
    private System.Nullable<System.DateTime> maintenanceExpiry;

    /// <summary>
    /// Режим подписки.
    /// </summary>
    private SubscriptionMode subscriptionMode;

    /// <summary>
    /// Получает идентификатор лицензии.
    /// </summary>
    /// <returns>
    /// Идентификатор лицензии.
    /// </returns>
    public System.Guid GetLicenseId()
    {
        // Every getter and setter in this class stores or returns the value as is, with no range,
        // null or cross-field checks; any rule between fields has to be enforced by whoever fills
        // the record.
        return this.licenseId;
    }

    /// <summary>
    /// Устанавливает идентификатор лицензии.
    /// </summary>
    /// <param name="licenseId">
    /// Идентификатор лицензии.
    /// </param>
    public void SetLicenseId(System.Guid licenseId)
    {
        // The identifier is not checked against Guid.Empty here, so an unset record reports an
        // empty Guid, not an error.
        this.licenseId = licenseId;
    }

    /// <summary>
    /// Получает идентификатор продукта.
    /// </summary>
    /// <returns>
    /// Идентификатор продукта.
    /// </returns>
    public System.Guid GetProductId()
    {
        return this.productId;
    }

    /// <summary>
    /// Устанавливает идентификатор продукта.
    /// </summary>
    /// <param name="productId">
    /// Идентификатор продукта.
    /// </param>
    public void SetProductId(System.Guid productId)
    {
        this.productId = productId;
    }

    /// <summary>
    /// Получает идентификатор сервера.
    /// </summary>
    /// <returns>
    /// Идентификатор сервера.
    /// </returns>
    public System.Guid GetServerId()
    {
        return this.serverId;
    }

    /// <summary>
    /// Устанавливает идентификатор сервера.
    /// </summary>
    /// <param name="serverId">
    /// Идентификатор сервера.
    /// </param>
    public void SetServerId(System.Guid serverId)
    {
        this.serverId = serverId;
    }

    /// <summary>
    /// Получает дату выдачи.
    /// </summary>
    /// <returns>
    /// Дата выдачи.
    /// </returns>
    public System.DateTime GetIssueDate()
    {
        return this.issueDate;
    }

    /// <summary>
    /// Устанавливает дату выдачи.
    /// </summary>
    /// <param name="issueDate">
    /// Дата выдачи.
    /// </param>
    public void SetIssueDate(System.DateTime issueDate)
    {
        // The issue date is a plain DateTime, so an unset record holds DateTime.MinValue; unlike
        // the expiry fields, it cannot be null.
        this.issueDate = issueDate;
    }

    /// <summary>
    /// Получаей информацию о типе лицензии
    /// </summary>
    /// <returns>
    /// Информация о типе лицензии.
    /// </returns>
    public ItpLibraryNet.Bo.Core.LicenseType GetLicenseType()
    {
        return this.licenseType;
    }

    /// <summary>
    /// Устанавливает информацию о типе лицензии
    /// </summary>
    /// <param name="licenseType">
    /// Информация о типе лицензии.
    /// </param>
    public void SetLicenseType(ItpLibraryNet.Bo.Core.LicenseType licenseType)
    {
        // The type and the base type are kept apart, so changing one never updates the other.
        this.licenseType = licenseType;
    }

    /// <summary>
    /// Получаей информацию о базовом типе лицензии
    /// </summary>
    /// <returns>
    /// Информация о базовом типе лицензии.
    /// </returns>
    public ItpLibraryNet.Bo.Core.LicenseType GetBaseLicenseType()
    {
        return this.baseLicenseType;
    }

    /// <summary>
    /// Устанавливает информацию о базовом типе лицензии
    /// </summary>
    /// <param name="baseLicenseType">
    /// Информация о базовом типе лицензии.
    /// </param>
    public void SetBaseLicenseType(ItpLibraryNet.Bo.Core.LicenseType baseLicenseType)
    {
        this.baseLicenseType = baseLicenseType;
    }

    /// <summary>
    /// Получает тип истечения срока действия.
    /// </summary>
    /// <returns>
    /// Тип истечения срока действия.
    /// </returns>
    public ItpLibraryNet.Bo.Core.LicenseExpirationType GetExpirationType()
    {
        return this.expirationType;
    }

    /// <summary>
    /// Устанавливает тип истечения срока действия.
    /// </summary>
    /// <param name="expirationType">
    /// Тип истечения срока действия.
    /// </param>
    public void SetExpirationType(ItpLibraryNet.Bo.Core.LicenseExpirationType expirationType)
    {
        this.expirationType = expirationType;
    }

    /// <summary>
    /// Получает количество.
    /// </summary>
    /// <returns>
    /// Количество.
    /// </returns>
    public int GetQuantity()
    {
        return this.quantity;
    }

    /// <summary>
    /// Устанавливает количество.
    /// </summary>
    /// <param name="quantity">
    /// Количество.
    /// </param>
    public void SetQuantity(int quantity)
    {
        // Quantity, user limit, activation count and activation limit are ints with no lower bound
        // here; zero or negative values are stored unchanged.
        this.quantity = quantity;
    }

    /// <summary>
    /// Получает максимальное количество пользователей.
    /// </summary>
    /// <returns>
    /// Максимальное количество пользователей.
    /// </returns>
    public int GetMaxUsers()
    {
        return this.maxUsers;
    }

    /// <summary>
    /// Устанавливает максимальное количество пользователей.
    /// </summary>
    /// <param name="maxUsers">
    /// Максимальное количество пользователей.
    /// </param>
    public void SetMaxUsers(int maxUsers)
    {
        this.maxUsers = maxUsers;
    }

    /// <summary>
    /// Получает дату окончания срока действия.
    /// </summary>
    /// <returns>
    /// Дата окончания срока действия.
    /// </returns>
    public System.Nullable<System.DateTime> GetExpirationDate()
    {
        return this.expirationDate;
    }

    /// <summary>
    /// Устанавливает дату окончания срока действия.
    /// </summary>
    /// <param name="expirationDate">
    /// Дата окончания срока действия.
    /// </param>
    public void SetExpirationDate(System.Nullable<System.DateTime> expirationDate)
    {
        // Null here stands for the absence of an expiration date; how that is read is left to the
        // callers.
        this.expirationDate = expirationDate;
    }

    /// <summary>
    /// Получает состояние лицензии.
    /// </summary>
    /// <returns>
    /// Состояние лицензии.
    /// </returns>
    public LicenseStatus GetStatus()
    {
        return this.status;
    }

    /// <summary>
    /// Устанавливает состояние лицензии.
    /// </summary>
    /// <param name="status">
    /// Состояние лицензии.
    /// </param>
    public void SetStatus(LicenseStatus status)
    {
        this.status = status;
    }

    /// <summary>
    /// Получает количество активаций
    /// </summary>
    /// <returns>
    /// Количество активаций.
    /// </returns>
    public int GetActivationCount()
    {
        return this.activationCount;
    }

    /// <summary>
    /// Устанавливает количество активаций
    /// </summary>
    /// <param name="activationCount">
    /// Количество активаций.
    /// </param>
    public void SetActivationCount(int activationCount)
    {
        // The count is never compared with the activation limit in this class, so the count can
        // exceed it.
        this.activationCount = activationCount;
    }

    /// <summary>
    /// Получает максимальное количество активаций.
    /// </summary>
    /// <returns>
    /// Максимальное количество активаций.
    /// </returns>
    public int GetMaxActivations()
    {
        return this.maxActivations;
    }

    /// <summary>
    /// Устанавливает максимальное количество активаций.
    /// </summary>
    /// <param name="maxActivations">
    /// Максимальное количество активаций.
    /// </param>
    public void SetMaxActivations(int maxActivations)
    {
        this.maxActivations = maxActivations;
    }

    /// <summary>
    /// Получает дату последней активации.
    /// </summary>
    /// <returns>
    /// Дата последней активации.
    /// </returns>
    public System.Nullable<System.DateTime> GetLastActivationDate()
    {
        return this.lastActivationDate;
    }

    /// <summary>
    /// Устанавливает дату последней активации.
    /// </summary>
    /// <param name="lastActivationDate">
    /// Дата последней активации.
    /// </param>
    public void SetLastActivationDate(System.Nullable<System.DateTime> lastActivationDate)
    {
        this.lastActivationDate = lastActivationDate;
    }

    /// <summary>
    /// Получает информацию о версии продукта
    /// </summary>
    /// <returns>
    /// Информация о версии продукта.
    /// </returns>
    public ItpLibraryNet.Bo.Core.PublicProductVersionShort GetProductVersion()
    {
        return this.productVersion;
    }

    /// <summary>
    /// Устанавливает информацию о версии продукта
    /// </summary>
    /// <param name="productVersion">
    /// Информация о версии продукта.
    /// </param>
    public void SetProductVersion(ItpLibraryNet.Bo.Core.PublicProductVersionShort productVersion)
    {
        // The version object is stored by reference, so later changes made through the caller's
        // reference show up in this record.
        this.productVersion = productVersion;
    }

    /// <summary>
    /// Проверяет, является ли лицензия пробной.
    /// </summary>
    /// <returns>
    /// <c>true</c> если лицензия пробная, <c>false</c> в противном случае.
    /// </returns>
    public bool GetIsTrial()
    {
        return this.isTrial;
    }

    /// <summary>
    /// Устанавливает, является ли лицензия пробной.
    /// </summary>
    /// <param name="isTrial">
    /// <c>true</c> если лицензия пробная, <c>false</c> в противном случае.
    /// </param>
    public void SetIsTrial(bool isTrial)
    {
        this.isTrial = isTrial;
    }

    /// <summary>
    /// Получает дату окончания обслуживания.
    /// </summary>
    /// <returns>
    /// Дата окончания обслуживания.
    /// </returns>
    public System.Nullable<System.DateTime> GetMaintenanceExpiry()
    {
        return this.maintenanceExpiry;
    }

    /// <summary>
    /// Устанавливает дату окончания обслуживания.
    /// </summary>
    /// <param name="maintenanceExpiry">
    /// Дата окончания обслуживания.
    /// </param>
    public void SetMaintenanceExpiry(System.Nullable<System.DateTime> maintenanceExpiry)
    {
        // Null means no maintenance date was set, the same convention as the other nullable dates.
        this.maintenanceExpiry = maintenanceExpiry;
    }

    /// <summary>
    /// Получает режим подписки.
    /// </summary>
    /// <returns>
    /// Режим подписки.
    /// </returns>
    public SubscriptionMode GetSubscriptionMode()
    {
        return this.subscriptionMode;
    }

    /// <summary>
    /// Устанавливает режим подписки.
    /// </summary>
    /// <param name="subscriptionMode">
    /// Режим подписки.
    /// </param>
    public void SetSubscriptionMode(SubscriptionMode subscriptionMode)
    {
        this.subscriptionMode = subscriptionMode;
    }
}
