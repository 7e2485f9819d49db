using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Configuration;

/// <summary>Path pieces for the API's resources.</summary>
/// <remarks>
/// Every identifier enters the path escaped once: a raw one could add a segment or a
/// query, and a doubled escape would reach the API as a different identifier than the one asked for.
/// </remarks>
internal static class RealtimeRegisterPaths
{
    private const string DomainRoot = "/v2/domains/";
    private const string CustomerRoot = "/v2/customers/";
    private const string ProcessRoot = "/v2/processes/";
    private const string FlagOn = "true";

    /// <summary>
    /// Callers pass the raw name, because escaping happens only here: "a/b" becomes "a%2Fb" and
    /// stays one segment.
    /// </summary>
    public static string Domain(string name) => DomainRoot + Uri.EscapeDataString(name);

    public static string Check(string name) => Domain(name) + "/check";

    public static string Transfer(string name) => Domain(name) + "/transfer";

    public static string Renew(string name) => Domain(name) + "/renew";

    public static string Update(string name) => Domain(name) + "/update";

    public static string Zone(string name) => Domain(name) + "/zone";

    public static string ZoneUpdate(string name) => Zone(name) + "/update";

    public static string Contact(string customer, string handle) =>
        CustomerRoot + Uri.EscapeDataString(customer) + "/contacts/" + Uri.EscapeDataString(handle);

    public static string Credit(string customer) => CustomerRoot + Uri.EscapeDataString(customer) + "/credit";

    /// <summary>
    /// The invariant culture keeps the id as plain digits whatever the thread's culture: 1234 gives
    /// "/v2/processes/1234".
    /// </summary>
    public static string Process(long processId) => ProcessRoot + processId.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// The key is appended unescaped, and the path must not already carry a query, or a second '?'
    /// would follow.
    /// </summary>
    public static string WithFlag(string path, string key) => path + '?' + key + '=' + FlagOn;
}
