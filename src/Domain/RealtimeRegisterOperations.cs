/*
 * Holds a fixed string name for each operation the plugin performs against Realtime Register, and
 * each value matches its constant's own name.
 */
namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>The names of the operations the plugin performs against Realtime Register.</summary>
internal static class RealtimeRegisterOperations
{
    public const string GetDomain = "GetDomain";
    public const string CheckAvailability = "CheckAvailability";
    public const string CreateContact = "CreateContact";
    public const string GetContact = "GetContact";
    public const string Register = "Register";
    public const string Transfer = "Transfer";
    public const string GetTransfer = "GetTransfer";
    public const string Renew = "Renew";
    public const string UpdateDomain = "UpdateDomain";
    public const string GetZone = "GetZone";
    public const string UpdateZone = "UpdateZone";
    public const string CancelProcess = "CancelProcess";
    /// <summary>
    /// GetCredit has no method of similar name in IRealtimeRegisterApi, and ProbeAsync there has no
    /// name here.
    /// </summary>
    public const string GetCredit = "GetCredit";
}
