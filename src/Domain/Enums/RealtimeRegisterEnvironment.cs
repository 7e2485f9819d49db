namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

/// <summary>The two Realtime Register environments.</summary>
internal enum RealtimeRegisterEnvironment
{
    /// <summary>Production.</summary>
    Production = 1,

    /// <summary>OT&amp;E (sandbox).</summary>
    Ote = 2,
}
