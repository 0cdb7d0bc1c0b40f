/// <summary>
/// Сведения о регистрации, передаваемые кодом офлайн-регистрации.
/// </summary>
internal sealed class OfflineLicenseData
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
    /// Имя пользователя.
    /// </summary>
    private string userName;

    /// <summary>
    /// Имя.
    /// </summary>
    private string firstName;

    /// <summary>
    /// Фамилия.
    /// </summary>
    private string lastName;

    /// <summary>
    /// Адрес электронной почты.
    /// </summary>
    private string email;

    /// <summary>
    /// Организация.
    /// </summary>
    private string company;

    /// <summary>
    /// Страна.
    /// </summary>
    private string country;

    /// <summary>
    /// Город.
    /// </summary>
    private string city;

    /// <summary>
    /// Телефон.
    /// </summary>
    private string phone;

    /// <summary>
    /// Имя компьютера.
    /// </summary>
    private string computerName;

    /// <summary>
    /// Идентификатор оборудования.
    /// </summary>
    private string hardwareId;

    /// <summary>
    /// Количество.
    /// </summary>
    private int quantity;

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
    /// Тип истечения срока действия.
    /// </summary>
    private ItpLibraryNet.Bo.Core.LicenseExpirationType expirationType;

    /// <summary>
    /// Максимальное количество пользователей.
    /// </summary>
    private int maxUsers;

    /// <summary>
    /// Срок действия.
    /// </summary>
    private int duration;

    /// <summary>
    /// Дата окончания срока действия.
    /// </summary>
    private System.Nullable<System.DateTime> expirationDate;

    /// <summary>
    /// Состояние лицензии.
    /// </summary>
    private LicenseStatus status;

    /// <summary>
    /// Количество активаций.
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
    /// Версия продукта.
    /// </summary>
    private ItpLibraryNet.Bo.Core.PublicProductVersionShort productVersion;

    /// <summary>
    /// Максимальная версия продукта.
    /// </summary>
    private ItpLibraryNet.Bo.Core.PublicProductVersionShort maxProductVersion;

    /// <summary>
    /// Признак пробной лицензии.
    /// </summary>
    private bool isTrial;

    /// <summary>
    /// Количество дней пробного периода.
    /// </summary>
    private int trialDays;

    /// <summary>
    /// Признак подписки.
    /// </summary>
    private bool isSubscription;

    /// <summary>
    /// Дата окончания обслуживания.
    /// </summary>
    private System.Nullable<System.DateTime> maintenanceExpiry;

    /// <summary>
    /// Режим подписки.
    /// </summary>
    private SubscriptionMode subscriptionMode;

    /// <summary>
    /// Получает: идентификатор лицензии.
    /// </summary>
    public System.Guid aby()
    {
        return this.licenseId;
    }

    /// <summary>
    /// Устанавливает: идентификатор лицензии.
    /// </summary>
    public void abz(System.Guid licenseId)
    {
        this.licenseId = licenseId;
    }

    /// <summary>
    /// Получает: идентификатор продукта.
    /// </summary>
    public System.Guid aca()
    {
        return this.productId;
    }

    /// <summary>
    /// Устанавливает: идентификатор продукта.
    /// </summary>
    public void acb(System.Guid productId)
    {
        this.productId = productId;
    }

    /// <summary>
    /// Получает: имя пользователя.
    /// </summary>
    public string acc()
    {
        return this.userName;
    }

    /// <summary>
    /// Устанавливает: имя пользователя.
    /// </summary>
    public void acd(string userName)
    {
        this.userName = userName;
    }

    /// <summary>
    /// Получает: имя.
    /// </summary>
    public string ace()
    {
        return this.firstName;
    }

    /// <summary>
    /// Устанавливает: имя.
    /// </summary>
    public void acf(string firstName)
    {
        this.firstName = firstName;
    }

    /// <summary>
    /// Получает: фамилия.
    /// </summary>
    public string acg()
    {
        return this.lastName;
    }

    /// <summary>
    /// Устанавливает: фамилия.
    /// </summary>
    public void ach(string lastName)
    {
        this.lastName = lastName;
    }

    /// <summary>
    /// Получает: адрес электронной почты.
    /// </summary>
    public string aci()
    {
        return this.email;
    }

    /// <summary>
    /// Устанавливает: адрес электронной почты.
    /// </summary>
    public void acj(string email)
    {
        this.email = email;
    }

    /// <summary>
    /// Получает: организация.
    /// </summary>
    public string ack()
    {
        return this.company;
    }

    /// <summary>
    /// Устанавливает: организация.
    /// </summary>
    public void acl(string company)
    {
        this.company = company;
    }

    /// <summary>
    /// Получает: страна.
    /// </summary>
    public string acm()
    {
        return this.country;
    }

    /// <summary>
    /// Устанавливает: страна.
    /// </summary>
    public void acn(string country)
    {
        this.country = country;
    }

    /// <summary>
    /// Получает: город.
    /// </summary>
    public string aco()
    {
        return this.city;
    }

    /// <summary>
    /// Устанавливает: город.
    /// </summary>
    public void acp(string city)
    {
        this.city = city;
    }

    /// <summary>
    /// Получает: телефон.
    /// </summary>
    public string acq()
    {
        return this.phone;
    }

    /// <summary>
    /// Устанавливает: телефон.
    /// </summary>
    public void acr(string phone)
    {
        this.phone = phone;
    }

    /// <summary>
    /// Получает: имя компьютера.
    /// </summary>
    public string acs()
    {
        return this.computerName;
    }

    /// <summary>
    /// Устанавливает: имя компьютера.
    /// </summary>
    public void act(string computerName)
    {
        this.computerName = computerName;
    }

    /// <summary>
    /// Получает: идентификатор оборудования.
    /// </summary>
    public string acu()
    {
        return this.hardwareId;
    }

    /// <summary>
    /// Устанавливает: идентификатор оборудования.
    /// </summary>
    public void acv(string hardwareId)
    {
        this.hardwareId = hardwareId;
    }

    /// <summary>
    /// Получает: количество.
    /// </summary>
    public int acw()
    {
        return this.quantity;
    }

    /// <summary>
    /// Устанавливает: количество.
    /// </summary>
    public void acx(int quantity)
    {
        this.quantity = quantity;
    }

    /// <summary>
    /// Получает: идентификатор сервера.
    /// </summary>
    public System.Guid acy()
    {
        return this.serverId;
    }

    /// <summary>
    /// Устанавливает: идентификатор сервера.
    /// </summary>
    public void acz(System.Guid serverId)
    {
        this.serverId = serverId;
    }

    /// <summary>
    /// Получает: дата выдачи.
    /// </summary>
    public System.DateTime ada()
    {
        return this.issueDate;
    }

    /// <summary>
    /// Устанавливает: дата выдачи.
    /// </summary>
    public void adb(System.DateTime issueDate)
    {
        this.issueDate = issueDate;
    }

    /// <summary>
    /// Получает: тип лицензии.
    /// </summary>
    public ItpLibraryNet.Bo.Core.LicenseType adc()
    {
        return this.licenseType;
    }

    /// <summary>
    /// Устанавливает: тип лицензии.
    /// </summary>
    public void ade(ItpLibraryNet.Bo.Core.LicenseType licenseType)
    {
        this.licenseType = licenseType;
    }

    /// <summary>
    /// Получает: тип истечения срока действия.
    /// </summary>
    public ItpLibraryNet.Bo.Core.LicenseExpirationType adf()
    {
        return this.expirationType;
    }

    /// <summary>
    /// Устанавливает: тип истечения срока действия.
    /// </summary>
    public void adg(ItpLibraryNet.Bo.Core.LicenseExpirationType expirationType)
    {
        this.expirationType = expirationType;
    }

    /// <summary>
    /// Получает: максимальное количество пользователей.
    /// </summary>
    public int adh()
    {
        return this.maxUsers;
    }

    /// <summary>
    /// Устанавливает: максимальное количество пользователей.
    /// </summary>
    public void adi(int maxUsers)
    {
        this.maxUsers = maxUsers;
    }

    /// <summary>
    /// Получает: срок действия.
    /// </summary>
    public int adj()
    {
        return this.duration;
    }

    /// <summary>
    /// Устанавливает: срок действия.
    /// </summary>
    public void adk(int duration)
    {
        this.duration = duration;
    }

    /// <summary>
    /// Получает: дата окончания срока действия.
    /// </summary>
    public System.Nullable<System.DateTime> adl()
    {
        return this.expirationDate;
    }

    /// <summary>
    /// Устанавливает: дата окончания срока действия.
    /// </summary>
    public void adm(System.Nullable<System.DateTime> expirationDate)
    {
        this.expirationDate = expirationDate;
    }

    /// <summary>
    /// Получает: состояние лицензии.
    /// </summary>
    public LicenseStatus adn()
    {
        return this.status;
    }

    /// <summary>
    /// Устанавливает: состояние лицензии.
    /// </summary>
    public void ado(LicenseStatus status)
    {
        this.status = status;
    }

    /// <summary>
    /// Получает: количество активаций.
    /// </summary>
    public int adp()
    {
        return this.activationCount;
    }

    /// <summary>
    /// Устанавливает: количество активаций.
    /// </summary>
    public void adq(int activationCount)
    {
        this.activationCount = activationCount;
    }

    /// <summary>
    /// Получает: максимальное количество активаций.
    /// </summary>
    public int adr()
    {
        return this.maxActivations;
    }

    /// <summary>
    /// Устанавливает: максимальное количество активаций.
    /// </summary>
    public void ads(int maxActivations)
    {
        this.maxActivations = maxActivations;
    }

    /// <summary>
    /// Получает: дата последней активации.
    /// </summary>
    public System.Nullable<System.DateTime> adt()
    {
        return this.lastActivationDate;
    }

    /// <summary>
    /// Устанавливает: дата последней активации.
    /// </summary>
    public void adu(System.Nullable<System.DateTime> lastActivationDate)
    {
        this.lastActivationDate = lastActivationDate;
    }

    /// <summary>
    /// Получает: версия продукта.
    /// </summary>
    public ItpLibraryNet.Bo.Core.PublicProductVersionShort adv()
    {
        return this.productVersion;
    }

    /// <summary>
    /// Устанавливает: версия продукта.
    /// </summary>
    public void adw(ItpLibraryNet.Bo.Core.PublicProductVersionShort productVersion)
    {
        this.productVersion = productVersion;
    }

    /// <summary>
    /// Получает: максимальная версия продукта.
    /// </summary>
    public ItpLibraryNet.Bo.Core.PublicProductVersionShort adx()
    {
        return this.maxProductVersion;
    }

    /// <summary>
    /// Устанавливает: максимальная версия продукта.
    /// </summary>
    public void ady(ItpLibraryNet.Bo.Core.PublicProductVersionShort maxProductVersion)
    {
        this.maxProductVersion = maxProductVersion;
    }

    /// <summary>
    /// Получает: признак пробной лицензии.
    /// </summary>
    public bool adz()
    {
        return this.isTrial;
    }

    /// <summary>
    /// Устанавливает: признак пробной лицензии.
    /// </summary>
    public void aea(bool isTrial)
    {
        this.isTrial = isTrial;
    }

    /// <summary>
    /// Получает: количество дней пробного периода.
    /// </summary>
    public int aeb()
    {
        return this.trialDays;
    }

    /// <summary>
    /// Устанавливает: количество дней пробного периода.
    /// </summary>
    public void aec(int trialDays)
    {
        this.trialDays = trialDays;
    }

    /// <summary>
    /// Получает: признак подписки.
    /// </summary>
    public bool aed()
    {
        return this.isSubscription;
    }

    /// <summary>
    /// Устанавливает: признак подписки.
    /// </summary>
    public void aee(bool isSubscription)
    {
        this.isSubscription = isSubscription;
    }

    /// <summary>
    /// Получает: дата окончания обслуживания.
    /// </summary>
    public System.Nullable<System.DateTime> aef()
    {
        return this.maintenanceExpiry;
    }

    /// <summary>
    /// Устанавливает: дата окончания обслуживания.
    /// </summary>
    public void aeg(System.Nullable<System.DateTime> maintenanceExpiry)
    {
        this.maintenanceExpiry = maintenanceExpiry;
    }

    /// <summary>
    /// Получает: режим подписки.
    /// </summary>
    public SubscriptionMode aeh()
    {
        return this.subscriptionMode;
    }

    /// <summary>
    /// Устанавливает: режим подписки.
    /// </summary>
    public void aei(SubscriptionMode subscriptionMode)
    {
        this.subscriptionMode = subscriptionMode;
    }
}
