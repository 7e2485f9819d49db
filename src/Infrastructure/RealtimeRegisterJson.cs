using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure;

internal static class RealtimeRegisterJson
{
    // Case-sensitive, because `OnLowBalance` and `OnLowbalance` are different fields. Strict
    // numbers, because a decimal where a count belongs is a backend that no longer means what
    // it said, and truncating it would make that invisible. Absent fields stay absent rather
    // than becoming zero, which is the whole point of the nullable wire members.
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = false,
        NumberHandling = JsonNumberHandling.Strict,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// CamelCase names, and null members are omitted rather than written as null.
    /// </summary>
    public static string Write<T>(T value) => JsonSerializer.Serialize(value, Options);

    /// <summary>Null when the body is not JSON, or not of the shape the operation reads.</summary>
    /// <remarks>
    /// JsonException only: a serializer that escapes it is a defect to surface, and a body
    /// it accepts in an impossible shape is the caller's NullReferenceException to answer.
    /// </remarks>
    public static T? TryRead<T>(string body)
        where T : class
    {
        try
        {
            // A body of the JSON literal null deserializes to null without throwing, so it is also
            // reported as null. An empty body throws JsonException.
            return JsonSerializer.Deserialize<T>(body, Options);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>A body that is not the shape the operation reads is a bug or a broken backend, so it surfaces rather than answering null.</summary>
    public static T Read<T>(string operation, string body)
        where T : class
    {
        var result = TryRead<T>(body);
        // The same error is raised for a JSON null body and for a body that is not JSON.
        return result ?? throw new RealtimeRegisterUnexpectedReplyException(operation, "the answer is not JSON of the documented shape");
    }
}
