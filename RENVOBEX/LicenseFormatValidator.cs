/// <summary>
/// Быстрая проверка формата кода регистрации до разбора регулярными выражениями.
/// </summary>
internal static class LicenseFormatValidator
{
    /// <summary>
    /// Проверяет, похожа ли строка на код регистрации.
    /// </summary>
    /// <param name="registrationKey">
    /// Код регистрации.
    /// </param>
    /// <returns>
    /// <c>true</c> если строка непустая и состоит только из печатных символов ASCII и пробелов, <c>false</c> в противном случае.
    /// </returns>
    public static bool aal(string registrationKey)
    {
        if (string.IsNullOrWhiteSpace(registrationKey))
        {
            return false;
        }

        foreach (char c in registrationKey)
        {
            if (c > 126 || (c < 32 && !char.IsWhiteSpace(c)))
            {
                return false;
            }
        }

        return true;
    }
}

/// <summary>
/// Регулярные выражения кода регистрации.
/// </summary>
internal static class LicensePatterns
{
    /// <summary>
    /// Символы, удаляемые из кода перед разбором: пробелы, переводы строк и дефисы между группами.
    /// </summary>
    public static readonly System.Text.RegularExpressions.Regex ow = new System.Text.RegularExpressions.Regex(@"[\s\-]");

    /// <summary>
    /// Код регистрации: префикс, тело в Base64 и контрольная сумма, разделённые точками.
    /// </summary>
    public static readonly System.Text.RegularExpressions.Regex ou = new System.Text.RegularExpressions.Regex(@"^([A-Za-z0-9]+)\.([A-Za-z0-9+/]+={0,2})\.([0-9A-Fa-f]{2})$");
}
