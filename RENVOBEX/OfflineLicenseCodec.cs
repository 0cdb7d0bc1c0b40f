/// <summary>
/// Определяет сервис генерации кодов регистраций FOR ITP.
/// </summary>
internal sealed class OfflineLicenseCodec : ItpLibraryNet.Services.OfflineCodeGeneratorBase
{
    /// <summary>
    /// Сериализация объекта регистрации.
    /// </summary>
    /// <param name="registration">
    /// Объект регистрации.
    /// </param>
    /// <returns>
    /// Значение регистрации.
    /// </returns>
    private static string Serialize(OfflineLicenseData registration)
    {
        // Writes every field in a fixed order with the same format, and Deserialize reads them
        // back purely by position, so adding, removing or reordering an append here needs the
        // matching change there. The text fields go through NormalizeBodyValue, so none of them
        // can contain ';', the character Deserialize splits on.
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        // Deserialize parses this position with new Guid, so the format passed to ToString must
        // produce text the Guid constructor accepts. The same holds for the next line and for the
        // value at position 13.
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.aby().ToString(StringDecoder.DecodeString(849969992)));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.aca().ToString(StringDecoder.DecodeString(849969992)));
        // The second argument is the length cap. For example, with a cap of 80, a 100-character
        // value keeps only its first 80 characters after any ';' is removed.
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.NormalizeBodyValue(registration.acc(), 80));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.NormalizeBodyValue(registration.ace(), 50));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.NormalizeBodyValue(registration.acg(), 50));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.NormalizeBodyValue(registration.aci(), 128));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.NormalizeBodyValue(registration.ack(), 50));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.NormalizeBodyValue(registration.acm(), 50));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.NormalizeBodyValue(registration.aco(), 50));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.NormalizeBodyValue(registration.acq(), 25));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.NormalizeBodyValue(registration.acs(), 50));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.NormalizeBodyValue(registration.acu(), 25));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.acw());
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.acy().ToString(StringDecoder.DecodeString(849969992)));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.ToDateString(registration.ada()));
        // If there is no license type, it is written as type 0 with an empty name. Deserialize
        // always creates a new LicenseType, so null comes back as an object with TypeId 0 and an
        // empty Name.
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.adc() == null ? 0 : registration.adc().TypeId);
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.adc() == null ? string.Empty : OfflineLicenseCodec.NormalizeBodyValue(registration.adc().Name, 25));
        // Enum values are written as their integer values, and Deserialize casts them back with
        // the same enum types.
        builder.AppendFormat(StringDecoder.DecodeString(849972357), (int)registration.adf());
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.adh());
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.adj());
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.ToDateString(registration.adl()));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), (int)registration.adn());
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.adp());
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.adr());
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.ToDateString(registration.adt()));
        // If there is no version object, empty strings are written. Deserialize always creates a
        // new PublicProductVersionShort, so such a value comes back as an object with empty
        // Version and VersionInternal.
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.adv() == null ? string.Empty : registration.adv().Version);
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.adv() == null ? string.Empty : registration.adv().VersionInternal);
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.adx() == null ? string.Empty : registration.adx().Version);
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.adx() == null ? string.Empty : registration.adx().VersionInternal);
        // Convert.ToInt32 turns the flag into 1 or 0. On reading, any non-zero integer becomes
        // true.
        builder.AppendFormat(StringDecoder.DecodeString(849972357), System.Convert.ToInt32(registration.adz()));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), registration.aeb());
        builder.AppendFormat(StringDecoder.DecodeString(849972357), System.Convert.ToInt32(registration.aed()));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), OfflineLicenseCodec.ToDateString(registration.aef()));
        builder.AppendFormat(StringDecoder.DecodeString(849972357), (int)registration.aeh());
        // Closing marker. Deserialize reports success only when this last field parses to 0.
        builder.AppendFormat(StringDecoder.DecodeString(849972357), 0);
        return builder.ToString();
    }

    /// <summary>
    /// Десериализация строки регистрации.
    /// </summary>
    /// <param name="registrationValue">
    /// Строка регистрации.
    /// </param>
    /// <param name="registration">
    /// Объект регистрации.
    /// </param>
    /// <returns>
    /// <c>true</c> если десериализация произошла успешно, <c>false</c> в противном случае.
    /// </returns>
    private static bool Deserialize(string registrationValue, out OfflineLicenseData registration)
    {
        // The out variable gets the new object before any parsing. If a later step throws, the
        // caller may still hold this partly filled object even though TryDecodeLicense returns
        // false.
        registration = new OfflineLicenseData();
        // StringSplitOptions.None keeps empty entries, so fields written as empty strings, such as
        // absent dates, still take up their positions.
        string[] values = registrationValue.Split(new char[] { ';' }, System.StringSplitOptions.None);
        int index = 0;

        // Fields are read at indices 0 to 33, and the marker is checked at index 34. Too few
        // fields throws IndexOutOfRangeException, and text that does not parse throws a format
        // exception. Deserialize does not catch either one; TryDecodeLicense turns them into
        // false.
        registration.abz(new System.Guid(values[index++]));
        registration.acb(new System.Guid(values[index++]));
        registration.acd(values[index++]);
        registration.acf(values[index++]);
        registration.ach(values[index++]);
        registration.acj(values[index++]);
        registration.acl(values[index++]);
        registration.acn(values[index++]);
        registration.acp(values[index++]);
        registration.acr(values[index++]);
        registration.act(values[index++]);
        registration.acv(values[index++]);
        registration.acx(System.Convert.ToInt32(values[index++]));
        registration.acz(new System.Guid(values[index++]));
        // This position is read with GetDate rather than GetDateNullable, so it must hold a full
        // 14-digit date.
        registration.adb(OfflineLicenseCodec.GetDate(values[index++]));
        registration.ade(new ItpLibraryNet.Bo.Core.LicenseType());
        registration.adc().TypeId = System.Convert.ToInt32(values[index++]);
        registration.adc().Name = values[index++];
        registration.adg((ItpLibraryNet.Bo.Core.LicenseExpirationType)System.Convert.ToInt32(values[index++]));
        registration.adi(System.Convert.ToInt32(values[index++]));
        registration.adk(System.Convert.ToInt32(values[index++]));
        registration.adm(OfflineLicenseCodec.GetDateNullable(values[index++]));
        registration.ado((LicenseStatus)System.Convert.ToInt32(values[index++]));
        registration.adq(System.Convert.ToInt32(values[index++]));
        registration.ads(System.Convert.ToInt32(values[index++]));
        registration.adu(OfflineLicenseCodec.GetDateNullable(values[index++]));
        registration.adw(new ItpLibraryNet.Bo.Core.PublicProductVersionShort());
        registration.adv().Version = values[index++];
        registration.adv().VersionInternal = values[index++];
        registration.ady(new ItpLibraryNet.Bo.Core.PublicProductVersionShort());
        registration.adx().Version = values[index++];
        registration.adx().VersionInternal = values[index++];
        // The stored integer is converted to bool, so 0 gives false and any other number gives
        // true.
        registration.aea(System.Convert.ToBoolean(System.Convert.ToInt32(values[index++])));
        registration.aec(System.Convert.ToInt32(values[index++]));
        registration.aee(System.Convert.ToBoolean(System.Convert.ToInt32(values[index++])));
        registration.aeg(OfflineLicenseCodec.GetDateNullable(values[index++]));
        registration.aei((SubscriptionMode)System.Convert.ToInt32(values[index++]));

        // Only the field at index 34 is checked here. Any extra fields after it are ignored.
        return System.Convert.ToInt32(values[index]) == 0;
    }

    /// <summary>
    /// Получает объект регистрации по ключу шифрования.
    /// </summary>
    /// <param name="registrationKey">
    /// Значение регистрации.
    /// </param>
    /// <param name="symmetricKey">
    /// Ключ шифрования.
    /// </param>
    /// <param name="registration">
    /// Объект регистрации.
    /// </param>
    /// <returns>
    /// <c>true</c> если ключ верен, <c>false</c> в противном случае.
    /// </returns>
    public static bool TryDecodeLicense(string registrationKey, ItpLibraryNet.Bo.Core.SymmetricKey symmetricKey, out OfflineLicenseData registration)
    {
        // Every early return leaves registration null.
        registration = null;

        if (!LicenseFormatValidator.aal(registrationKey))
        {
            return false;
        }

        System.Text.RegularExpressions.Match match;
        bool result;
        // Text matched by the ow pattern is removed first, and the ou pattern is then matched
        // against what remains.
        string oldBase64 = LicensePatterns.ow.Replace(registrationKey, string.Empty);
        match = LicensePatterns.ou.Match(oldBase64);

        if (!match.Success)
        {
            return false;
        }

        // The count includes group 0, the whole match, so the ou pattern must have exactly three
        // capture groups. Only groups 1 and 2 are used.
        if (match.Groups.Count != 4)
        {
            return false;
        }

        // A capture group that did not take part in the match gives an empty string instead of
        // failing.
        string prefix = !match.Groups[1].Success ? string.Empty : match.Groups[1].Value;
        string crypted = !match.Groups[2].Success ? string.Empty : match.Groups[2].Value;

        try
        {
            // Invalid Base64 makes FromBase64String throw, and the catch below turns that into
            // false.
            byte[] cryptedBytes = System.Convert.FromBase64String(crypted);
            AesDecryptor codecService = new AesDecryptor(symmetricKey);
            string @decrypted;
            byte[] @decryptedBytes = null;
            // The decrypted bytes pass through PayloadUnpacker.mu, and only its output is decoded
            // as text.
            PayloadUnpacker.mu(codecService.afc(cryptedBytes), out @decryptedBytes);
            // Encoding.Default depends on the platform, so the code that produced the key must
            // have written the text in the same encoding.
            decrypted = System.Text.Encoding.Default.GetString(@decryptedBytes);

            // The payload is parsed only when the prefix equals this constant. Any other prefix
            // returns false even if the payload decrypted.
            if (prefix == StringDecoder.DecodeString(849972342))
            {
                result = Deserialize(decrypted, out registration);
            }
            else
            {
                result = false;
            }
        }
        catch (System.Exception)
        {
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Приводит текстовое значение к виду для записи: без разделителя ';' и не длиннее заданного.
    /// </summary>
    private static string NormalizeBodyValue(string value, int maxLength)
    {
        // A null value becomes an empty string before the ';' characters are removed. Truncation
        // happens after removal, so "ab;cdef" with a cap of 4 gives "abcd".
        value = (value ?? string.Empty).Replace(";", string.Empty);
        return value.Length > maxLength ? value.Substring(0, maxLength) : value;
    }

    /// <summary>
    /// Записывает дату; отсутствующая дата записывается пустой строкой.
    /// </summary>
    private static string ToDateString(System.Nullable<System.DateTime> date)
    {
        // The invariant culture fixes the digits and separators whatever the current culture.
        // Milliseconds and DateTimeKind are not written, so a round trip drops both.
        return date.HasValue ? date.Value.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
    }

    /// <summary>
    /// Читает дату, записанную <see cref="ToDateString" />.
    /// </summary>
    private static System.DateTime GetDate(string value)
    {
        // ParseExact requires exactly the 14-digit pattern and throws FormatException otherwise.
        // The result has DateTimeKind.Unspecified.
        return System.DateTime.ParseExact(value, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Читает дату, которой может не быть.
    /// </summary>
    private static System.Nullable<System.DateTime> GetDateNullable(string value)
    {
        // Only null or an empty string means "no date". Any other text goes to GetDate and must be
        // a valid date.
        return string.IsNullOrEmpty(value) ? (System.Nullable<System.DateTime>)null : OfflineLicenseCodec.GetDate(value);
    }
}
