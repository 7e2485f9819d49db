// Stand-in for the hosting panel's SDK (Hostpanel.Sdk): only what the plug-in uses.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>The base of a registrar plug-in: its id and its settings.</summary>
public abstract class RegistrarProviderBase(string id, IConfiguration configuration, ILogger logger)
{
    public string Id { get; } = id;

    protected ILogger Logger { get; } = logger;

    /// <summary>One of the plug-in's settings: the key under the configuration section named by the plug-in's id.</summary>
    protected string? GetConfig(string key) => configuration.GetSection(Id)[key];
}
