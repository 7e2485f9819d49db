namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>The contact roles an order carries.</summary>
internal static class RealtimeRegisterContactRoles
{
    /// <summary>
    /// Role values are upper-case; these three are the only roles defined.
    /// </summary>
    public const string Admin = "ADMIN";
    public const string Billing = "BILLING";
    public const string Tech = "TECH";
}
