/*
 * Builds the plug-in status from a connection test: healthy only when the outcome is Connected,
 * with a message that names the account, the environment and the outcome but no credentials.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Application;

/// <summary>The plug-in's status, told from a connection test: never the API key.</summary>
internal static class RealtimeRegisterStatusReports
{
    public static PluginStatusReport From(PanelConnectionTestResult result, RegistrarConnection connection)
    {
        string environment = connection.TestMode ? "test mode" : "live";
        // A blank or whitespace-only name shows as "(no account)". Any other name is trimmed
        // first.
        string account = string.IsNullOrWhiteSpace(connection.AccountName) ? "(no account)" : connection.AccountName.Trim();
        return new PluginStatusReport(
            result.Outcome == PanelConnectionOutcome.Connected,
            $"Realtime Register account {account} ({environment}): {result.Outcome}.");
    }
}
