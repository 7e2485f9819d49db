/*
 * Holds one backend request as a value: an operation label, HTTP method, relative path, an
 * optional JSON body and a flag.
 */
using System.Net.Http;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure;

internal sealed record RealtimeRegisterCall(string Operation, HttpMethod Method, string PathAndQuery, string? JsonBody = null, bool NotFoundIsAbsence = false)
{
    /// <summary>
    /// The record's ToString shows only Operation and Method, so the path and body never appear in
    /// printed output.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Operation = ").Append(Operation);
        builder.Append(", Method = ").Append(Method);
        return true;
    }
}
