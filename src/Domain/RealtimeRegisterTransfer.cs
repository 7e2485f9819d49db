namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>The payload of a domain transfer; its printed form hides the auth code.</summary>
internal sealed record RealtimeRegisterTransfer(
    RealtimeRegisterDomainName Domain,
    string AuthCode,
    int Months,
    bool Privacy,
    RealtimeRegisterContactHandles Handles)
{
    /// <summary>
    /// The record's ToString prints through this method. The auth code is masked, and Handles is
    /// left out of the printed form.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Domain = ").Append(Domain.Name);
        // The code itself is never appended, so it cannot reach logs through ToString.
        builder.Append(", AuthCode = ").Append("***");
        builder.Append(", Months = ").Append(Months);
        builder.Append(", Privacy = ").Append(Privacy);
        return true;
    }
}
