using System.Net;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Mapping;

/// <summary>A refused call: its HTTP status and the error type the API named, when it named a usable one.</summary>
internal sealed record RealtimeRegisterError(HttpStatusCode Status, string? Type);
