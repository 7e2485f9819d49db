namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>
///     The provider answered in a shape the API does not document, so the connector says so rather than reading a
///     fallback value.
/// </summary>
internal sealed class RealtimeRegisterUnexpectedReplyException(string operation, string reason)
    : Exception($"Realtime Register's answer to {operation} is not what the API documents: {reason}.");
