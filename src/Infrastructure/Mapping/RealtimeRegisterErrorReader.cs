/*
 * Pulls the error type out of a failed reply's body and keeps it only when it looks like a type
 * name. The classifier therefore sees a usable type or null.
 */
using System.Linq;
using System.Net;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Mapping;

/// <summary>Reads the error shape the API returns on a failed call.</summary>
internal static class RealtimeRegisterErrorReader
{
    private const int MaxTypeLength = 64;

    public static RealtimeRegisterError Read(HttpStatusCode status, string body)
    {
        var type = RealtimeRegisterJson.TryRead<RealtimeRegisterErrorWire>(body)?.Type;

        return new RealtimeRegisterError(status, type is not null && IsType(type) ? type : null);
    }

    /// <summary>
    /// Accepts 1 to 64 ASCII letters or digits that start with an upper-case letter. For example,
    /// ObjectExists passes, but objectExists and Object-Exists do not.
    /// </summary>
    private static bool IsType(string text) =>
        text.Length is >= 1 and <= MaxTypeLength
        && char.IsAsciiLetterUpper(text[0])
        && text.All(char.IsAsciiLetterOrDigit);
}
