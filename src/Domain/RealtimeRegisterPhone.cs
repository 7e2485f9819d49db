using System.Linq;
using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>
///     Builds the <c>+&lt;country&gt;.&lt;national&gt;</c> phone number that the EPP standard requires, from what
///     the panel holds about a contact: the structured number when there is one, otherwise the text number.
/// </summary>
internal static class RealtimeRegisterPhone
{
    /// <summary>The shortest whole number accepted.</summary>
    private const int MinLength = 4;

    /// <summary>RFC 5733 upper bound on the length of the whole number.</summary>
    private const int MaxLength = 17;

    /// <summary>Country codes are at most three digits.</summary>
    private const int MaxCountryCodeDigits = 3;

    /// <summary>The separators people type between the digits; they are removed from the national part.</summary>
    private static readonly char[] Separators = [' ', '-', '(', ')'];

    /// <summary>
    ///     The number built from the contact's structured number when it has one, otherwise the contact's text
    ///     number normalised; null when neither yields a number of the accepted shape.
    /// </summary>
    public static string? From(RegistrarContact contact)
    {
        ArgumentNullException.ThrowIfNull(contact);
        var number = contact.PhoneNumber;
        // A structured number always wins, even when it fails the length bounds; the text number
        // is then never tried and the result is null.
        return number is null ? Normalize(contact.Phone) : FromParts(number);
    }

    /// <summary>The number built from the structured parts; null when its length is outside the accepted bounds.</summary>
    public static string? FromParts(RegistrarPhone parts)
    {
        ArgumentNullException.ThrowIfNull(parts);

        var number = parts.ToEpp();
        // The bounds apply to the whole string, including the '+' and the '.'.
        return number.Length is >= MinLength and <= MaxLength ? number : null;
    }

    /// <summary>
    ///     The text number checked and cleaned of separators. Null when the text is not of the
    ///     <c>+&lt;country&gt;.&lt;national&gt;</c> shape.
    /// </summary>
    public static string? Normalize(string? text)
    {
        var trimmed = text?.Trim();
        if (string.IsNullOrEmpty(trimmed) || trimmed[0] != '+')
        {
            return null;
        }

        var dot = trimmed.IndexOf('.');
        // This rejects a missing dot (-1), an empty country code ("+.5") and a country code over
        // three digits: "+1234.5" has its dot at 5, which gives four digits.
        if (dot < 2 || dot - 1 > MaxCountryCodeDigits)
        {
            return null;
        }

        var countryCode = trimmed[1..dot];
        // Separators are stripped only after the dot. A space or dash in the country code is kept,
        // so the digit check below refuses it.
        var national = new string(trimmed[(dot + 1)..]
            .Where(character => !Separators.Contains(character))
            .ToArray());
        // char.IsAsciiDigit refuses non-ASCII digits as well as letters and any separator not
        // listed.
        if (!countryCode.All(char.IsAsciiDigit) || national.Length == 0 || !national.All(char.IsAsciiDigit))
        {
            return null;
        }

        var joined = $"+{countryCode}.{national}";
        // Length is checked after cleaning: "+31.20 123 4567" becomes "+31.201234567", which is 13
        // characters and accepted.
        return joined.Length is >= MinLength and <= MaxLength ? joined : null;
    }
}
