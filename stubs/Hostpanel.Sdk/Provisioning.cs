// Stand-in for the hosting panel's SDK (Hostpanel.Sdk): only what the plug-in uses.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Provisioning;

/// <summary>The panel's outbound HTTP: every client a plug-in uses comes from here.</summary>
public interface IPanelTransport
{
    HttpClient CreateClient();
}

/// <summary>The answer to a connection test.</summary>
public sealed record PanelConnectionTestResult(PanelConnectionOutcome Outcome)
{
    public static PanelConnectionTestResult Connected() => new(PanelConnectionOutcome.Connected);

    public static PanelConnectionTestResult Failed(PanelConnectionOutcome outcome) => new(outcome);
}
