namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Configuration;

/// <summary>The query keys this plugin reads.</summary>
internal static class RealtimeRegisterQueryKeys
{
    /// <summary>
    /// The key is camel-case, unlike the PascalCase operation names.
    /// </summary>
    public const string RenewPrice = "renewPrice";
}
