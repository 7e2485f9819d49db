using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

/// <summary>Body for POST /v2/domains/{domainName}/transfer.</summary>
internal sealed record RealtimeRegisterTransferWire(
    string Customer, string? Registrant, string Authcode, int Period,
    bool PrivacyProtect, IReadOnlyList<RealtimeRegisterDomainContactWire> Contacts);
