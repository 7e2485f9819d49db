using System.Net;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure;

internal sealed record RealtimeRegisterHttpReply(HttpStatusCode Status, string Body)
{
    /// <summary>A status in 200–299; anything else is either absence or an error, decided per operation.</summary>
    public bool IsSuccess => RealtimeRegisterStatusRanges.IsSuccess(Status);

    /// <summary>
    /// ToString shows the numeric status and the body's length, never the body's text.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Status = ").Append((int)Status);
        builder.Append(", Body = ").Append(Body.Length).Append(" characters");
        return true;
    }
}
