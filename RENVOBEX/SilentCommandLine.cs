/// <summary>
/// Вспомогательный класс работы с комманной строкой.
/// </summary>
internal sealed class SilentCommandLine
{
    /// <summary>
    /// Преобразование комманной строки в аргументы.
    /// </summary>
    private readonly string[] args;

    /// <summary>
    /// Инициализирует новый объект <see cref="SilentCommandLine"/>.
    /// </summary>
    public SilentCommandLine()
    {
        // Element 0 is the program path, so switches start at index 1.
        this.args = System.Environment.GetCommandLineArgs();
    }

    /// <summary>
    /// Проверяет переданы ли аргументы из списка для ITP
    /// </summary>
    /// <returns>
    /// <c>true</c> если есть хотяб один аргумент для ITP, <c>false</c> в противном случае.
    /// </returns>
    public bool IsSilentCommand()
    {
        // Without at least one argument after the program path there is nothing to match.
        if (this.args.Length < 2)
        {
            return false;
        }

        string parameter = this.args[1];
        // Every command before All is tried; All only marks the count, so new commands must be
        // added above it.
        for (int item = 0; item < (int)CommandKind.All; item++)
        {
            string managedParameter = string.Format(StringDecoder.DecodeString(849970652), ((CommandKind)item).ToString());
            // Matching is case-insensitive and culture-invariant, so "/x" and "/X" count as the
            // same switch.
            if (string.Compare(parameter, managedParameter, System.StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Проверяет переданы ли аргументы запуска активации тихого режима
    /// </summary>
    /// <returns>
    /// <c>true</c> если есть хотяб один аргумент для запуска активации тихого режима, <c>false</c> в противном случае.
    /// </returns>
    public bool IsSilentActivate()
    {
        return this.IsEnumeratedArgument(CommandKind.ITPSilentActivate);
    }

    /// <summary>
    /// Проверяет переданы ли аргументы запуска регистрации тихого режима
    /// </summary>
    /// <param name="registrationValue">
    /// Регистрация из командной строки.
    /// </param>
    /// <returns>
    /// <c>true</c> если есть хотяб один аргумент для запуска регистрации тихого режима, <c>false</c> в противном случае.
    /// </returns>
    public bool TryGetSilentRegister(out string registrationValue)
    {
        return this.IsEnumeratedSerialArguments(CommandKind.ITPSilentRegister, out registrationValue);
    }

    /// <summary>
    /// Проверяет переданы ли аргументы запуска активации обновления тихого режима
    /// </summary>
    /// <param name="productKey">
    /// Ключ продукта из командной строки.
    /// </param>
    /// <param name="productVersion">
    /// Версия ключа продукта из командной строки.
    /// </param>
    /// <returns>
    /// <c>true</c> если есть хотяб один аргумент для запуска регистрации тихого режима, <c>false</c> в противном случае.
    /// </returns>
    public bool TryGetSilentRenew(out string productKey, out string productVersion)
    {
        return this.IsEnumeratedSerialArguments(CommandKind.ITPSilentRenew, out productKey, out productVersion);
    }

    /// <summary>
    /// Проверяет переданы ли аргументы запуска запроса информации
    /// </summary>
    /// <returns>
    /// <c>true</c> если есть хотяб один аргумент для запроса информации, <c>false</c> в противном случае.
    /// </returns>
    public bool IsVersionRequest()
    {
        return this.IsEnumeratedArgument(CommandKind.ITPVersion);
    }

    /// <summary>
    /// Проверяет переданы ли аргументы запуска активации тихого режима
    /// </summary>
    /// <param name="managedArgument">
    /// Преданный параметр из командной строки.
    /// </param>
    /// <returns>
    /// <c>true</c> если есть хотяб один аргумент для запуска активации тихого режима, <c>false</c> в противном случае.
    /// </returns>
    private bool IsEnumeratedArgument(CommandKind managedArgument)
    {
        // Only the first argument is checked; a switch given in any later position is not
        // recognised.
        if (this.args.Length < 2)
        {
            return false;
        }

        string parameter = this.args[1];
        string managedParameter = string.Format(StringDecoder.DecodeString(849970652), managedArgument.ToString());
        if (string.Compare(parameter, managedParameter, System.StringComparison.InvariantCultureIgnoreCase) == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Проверяет переданы ли аргументы запуска регистрации тихого режима
    /// </summary>
    /// <param name="managedArgument">
    /// Преданный параметр из командной строки.
    /// </param>
    /// <param name="registrationValue">
    /// Значение регистрации из командной строки.
    /// </param>
    /// <returns>
    /// <c>true</c> если есть хотяб один аргумент для запуска регистрации тихого режима, <c>false</c> в противном случае.
    /// </returns>
    private bool IsEnumeratedSerialArguments(CommandKind managedArgument, out string registrationValue)
    {
        registrationValue = string.Empty;
        // The value is taken from the next argument; when it is missing the switch is not
        // recognised at all.
        if (this.args.Length < 3)
        {
            return false;
        }

        string parameter = this.args[1];
        string managedParameter = string.Format(StringDecoder.DecodeString(849970652), managedArgument.ToString());
        if (string.Compare(parameter, managedParameter, System.StringComparison.InvariantCultureIgnoreCase) == 0)
        {
            registrationValue = this.args[2];
            return true;
        }

        return false;
    }

    /// <summary>
    /// Проверяет переданы ли аргументы запуска регистрации обновления режима
    /// </summary>
    /// <param name="managedArgument">
    /// Преданный параметр из командной строки.
    /// </param>
    /// <param name="productKey">
    /// Ключ продукта из командной строки.
    /// </param>
    /// <param name="productVersion">
    /// Версия ключа продукта из командной строки.
    /// </param>
    /// <returns>
    /// <c>true</c> если есть хотяб один аргумент для запуска регистрации обновления режима, <c>false</c> в противном случае.
    /// </returns>
    private bool IsEnumeratedSerialArguments(CommandKind managedArgument, out string productKey, out string productVersion)
    {
        productKey = string.Empty;
        productVersion = string.Empty;
        // Both the key and the version must follow the switch; anything after them is ignored.
        if (this.args.Length < 4)
        {
            return false;
        }

        string parameter = this.args[1];
        string managedParameter = string.Format(StringDecoder.DecodeString(849970652), managedArgument.ToString());
        if (string.Compare(parameter, managedParameter, System.StringComparison.InvariantCultureIgnoreCase) == 0)
        {
            productKey = this.args[2];
            productVersion = this.args[3];
            return true;
        }

        return false;
    }

    /// <summary>
    /// Специальные командные строки ITP.
    /// </summary>
    private enum CommandKind
    {
        /// <summary>
        /// Тихий запуск активации.
        /// </summary>
        ITPSilentActivate = 0,

        /// <summary>
        /// Тихий запуск регистрации.
        /// </summary>
        ITPSilentRegister,

        /// <summary>
        /// Тихий запуск активации обновления.
        /// </summary>
        ITPSilentRenew,

        /// <summary>
        /// Тихий запрос информации.
        /// </summary>
        ITPVersion,

        /// <summary>
        /// Количество команд.
        /// </summary>
        All
    }
}
