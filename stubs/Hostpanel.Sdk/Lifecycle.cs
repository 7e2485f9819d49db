// Stand-in for the hosting panel's SDK (Hostpanel.Sdk): only what the plug-in uses.
namespace Hostpanel.Sdk.Plugins.Lifecycle;

/// <summary>A plug-in that reports its own health to the panel.</summary>
public interface IPluginStatus
{
    Task<PluginStatusReport> GetStatusAsync(CancellationToken ct);
}

/// <summary>Whether the plug-in can do its work, and a line for the panel's operator.</summary>
public sealed record PluginStatusReport(bool Healthy, string Message);
