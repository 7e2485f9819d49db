namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

/// <summary>
/// One backend answer for one TLD. Names are the backend's, not this module's vocabulary,
/// so a rename on their side shows up as a difference in this file and nowhere else.
/// Prices are whole cents: the backend reports money as an integer and never as a decimal,
/// which is why nothing here converts through a float.
/// </summary>
internal sealed record RealtimeRegisterAvailabilityWire(bool? Available, bool? Premium, string? Currency, long? Price, long? RenewPrice);
