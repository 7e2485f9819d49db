namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>The payload of a domain registration.</summary>
internal sealed record RealtimeRegisterRegistration(
    RealtimeRegisterDomainName Domain,
    int Months,
    bool Privacy,
    bool AutoRenew,
    IReadOnlyList<string> Nameservers,
    RealtimeRegisterContactHandles Handles);
