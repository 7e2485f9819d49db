using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

//A contact as Realtime Register holds it. Its handle is `hp-` followed by the
//first 32 hex digits of the SHA-256 of all of its fields, so the same contact
//always gets the same handle. `Organization` and `State` are null when blank.
internal sealed record RealtimeRegisterContact(
    string Name,
    string? Organization,
    IReadOnlyList<string> AddressLines,
    string PostalCode,
    string City,
    string? State,
    string Country,
    string Email,
    string Voice)
{
    public const string HandlePrefix = "hp-";
    private const int HandleHashLength = 32;
    private const int CountryCodeLength = 2;
    /// <summary>
    /// Both separators are control characters, which IsText keeps out of the fields it checks, so
    /// text in those fields cannot pass for a boundary between them.
    /// </summary>
    private const char FieldSeparator = '\x1f';
    private const char LineSeparator = '\x1e';

    //Personal data is printed as `***`; only the country is shown.
    private bool PrintMembers(StringBuilder builder)
    {
        _ = builder.Append(nameof(Name)).Append(" = ").Append("***");
        _ = builder.Append(", ").Append(nameof(Organization)).Append(" = ")
            .Append("***");
        _ = builder.Append(", ").Append(nameof(AddressLines)).Append(" = ")
            .Append("***");
        _ = builder.Append(", ").Append(nameof(PostalCode)).Append(" = ")
            .Append("***");
        _ = builder.Append(", ").Append(nameof(City)).Append(" = ").Append("***");
        _ = builder.Append(", ").Append(nameof(State)).Append(" = ").Append("***");
        _ = builder.Append(", ").Append(nameof(Country)).Append(" = ")
            .Append(Country);
        _ = builder.Append(", ").Append(nameof(Email)).Append(" = ").Append("***");
        _ = builder.Append(", ").Append(nameof(Voice)).Append(" = ").Append("***");

        return true;
    }

    /// <summary>
    /// Any change to any field gives a new handle. A handle is always 35 characters: the
    /// 3-character prefix and 32 hex digits.
    /// </summary>
    public string Handle => HandlePrefix + this.Fingerprint();

    /// <summary>
    ///     Shapes the registrar's contact the way Realtime Register takes one,
    ///     or returns `null` when it has no usable phone number or would not
    ///     be accepted.
    /// </summary>
    public static RealtimeRegisterContact? TryFrom(RegistrarContact contact)
    {
        // The outer trim drops the joining space when either part is blank, so "" and "Lee" give
        // "Lee".
        var name = (contact.FirstName.Trim() + " " + contact.LastName.Trim()).Trim();
        // Address2 may be null. Null and blank lines are dropped, so this leaves two lines, one or
        // none.
        var addressLines = new[] { contact.Address1, contact.Address2 }
            .Select(static line => line?.Trim())
            .OfType<string>()
            .Where(static line => line.Length > 0)
            .ToList();
        var country = contact.Country.Trim().ToUpperInvariant();
        var email = contact.Email.Trim();
        var voice = RealtimeRegisterPhone.From(contact);

        var shaped = new RealtimeRegisterContact(
            name,
            NullWhenBlank(contact.Organization),
            addressLines,
            contact.PostalCode.Trim(),
            contact.City.Trim(),
            NullWhenBlank(contact.State),
            country,
            email,
            voice ?? string.Empty);

        // IsComplete does not look at the phone, so a missing one must be caught here; the empty
        // phone used to build the record is never returned.
        return voice is null || !shaped.IsComplete() ? null : shaped;
    }

    /// <summary>Shaped the other way, for reading a handle's contact back.</summary>
    public RegistrarContact ToRegistrar()
    {
        // Splits at the first space: "Anna Maria Lee" gives first name "Anna" and last name "Maria
        // Lee".
        var separator = Name.IndexOf(' ');
        var firstName = separator < 0 ? Name : Name[..separator];
        var lastName = separator < 0 ? string.Empty : Name[(separator + 1)..].Trim();

        // Lines after the first are joined with ", " into one second line, so a contact read back
        // never has more than two address lines.
        return new RegistrarContact(
            firstName,
            lastName,
            Organization,
            Email,
            Voice,
            AddressLines.Count > 0 ? AddressLines[0] : string.Empty,
            AddressLines.Count > 1
                ? string.Join(", ", AddressLines.Skip(1))
                : null,
            City,
            State ?? string.Empty,
            PostalCode,
            Country);
    }

    //What Realtime Register would accept into its pool.
    private bool IsComplete() =>
        this.IsText(this.Name, RealtimeRegisterLimits.MaxContactText) &&
        (this.Organization is null || this.Organization.Length <= RealtimeRegisterLimits.MaxContactText) &&
        this.AddressLines.Count is >= 1 and <= RealtimeRegisterLimits.MaxAddressLines &&
        this.AddressLines.All(line => this.IsText(line, RealtimeRegisterLimits.MaxContactText)) &&
        this.IsText(this.PostalCode, RealtimeRegisterLimits.MaxPostalCode) &&
        this.IsText(this.City, RealtimeRegisterLimits.MaxContactText) &&
        (this.State is null || this.State.Length <= RealtimeRegisterLimits.MaxContactText) &&
        this.Country.Length == CountryCodeLength &&
        this.Country.All(char.IsAsciiLetterUpper) &&
        this.Email.Length is >= RealtimeRegisterLimits.MinEmailLength and <= RealtimeRegisterLimits.MaxContactText &&
        this.Email.Contains('@');

    private string Fingerprint()
    {
        // A null and an empty organization or state hash the same; TryFrom never stores an empty
        // one.
        var shape = string.Join(FieldSeparator, [this.Name,
            this.Organization ?? string.Empty,
            string.Join(LineSeparator, this.AddressLines), this.PostalCode, this.City,
            this.State ?? string.Empty, this.Country, this.Email, this.Voice,]);

        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(shape));
        // The 32 hex digits are the first 16 of the 32 hash bytes, lowercased so the handle has
        // one spelling.
        return Convert.ToHexString(hash)[..HandleHashLength].ToLowerInvariant();
    }

    private bool IsText(string text, int max) =>
        text.Length >= RealtimeRegisterLimits.MinLength && text.Length <= max && !text.Any(char.IsControl);

    //Blank text becomes `null`, not an empty string.
    private static string? NullWhenBlank(string? text)
    {
        var trimmed = text?.Trim();
        return string.IsNullOrEmpty(trimmed) ? null : trimmed;
    }
}
