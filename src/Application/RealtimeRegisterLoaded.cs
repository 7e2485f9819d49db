using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Application;

/// <summary>
/// The outcome of looking up one domain name.  One shape serves every read the plugin needs, so the host
/// learns whether the read worked, which connection and name were carried, and<br />
/// the value the answer supplied.
/// <para>
/// The value is carried only beside the success identification, so whatever the host is given either proves
/// the authorisation to use it or is nothing at all.<br />
/// Reaching for the connection or name of an outcome that carries none is a programming error and refuses loudly rather
/// than handing over nothing.
/// </para>
/// </summary>
internal sealed class RealtimeRegisterLoaded<T> where T : class
{
    /// <summary>Why the lookup failed, or nothing when it succeeded.</summary>
    public RealtimeRegisterFailure? Failure => _reply.Failure;

    /// <summary>The connection the lookup was carried to authorise it.</summary>
    /// <exception cref="System.InvalidOperationException">When the lookup failed and there is nothing to answer with.</exception>
    public RealtimeRegisterConnection Connection => _connection ?? throw NothingLoaded();

    /// <summary>The name the lookup was for.</summary>
    /// <exception cref="System.InvalidOperationException">When the lookup failed and there is nothing to answer with.</exception>
    public RealtimeRegisterDomainName Name => _name ?? throw NothingLoaded();

    /// <summary>The value the read supplied, ready to answer with; check <see cref="Failure" /> first.</summary>
    public T Value => _reply.Value;

    /// <summary>
    /// Null only on a failed outcome. The Connection getter turns that null into an
    /// InvalidOperationException instead of passing it on.
    /// </summary>
    private readonly RealtimeRegisterConnection? _connection;
    private readonly RealtimeRegisterDomainName? _name;
    /// <summary>
    /// Failure and Value both read through this, so the failure reason is held in one place only.
    /// </summary>
    private readonly RealtimeRegisterReply<T> _reply;

    /// <summary>
    /// Private so that only Found and Failed can build an outcome, which keeps connection and name
    /// both present on success and both null on failure.
    /// </summary>
    private RealtimeRegisterLoaded(RealtimeRegisterConnection? connection, RealtimeRegisterDomainName? name, RealtimeRegisterReply<T> reply)
    {
        _connection = connection;
        _name = name;
        _reply = reply;
    }

    /// <summary>Carries a successful lookup's value beside the authorisation it relied upon.</summary>
    public static RealtimeRegisterLoaded<T> Found(RealtimeRegisterConnection connection, RealtimeRegisterDomainName name, T value) =>
        new(connection, name, RealtimeRegisterReply<T>.Answered(value));

    /// <summary>Records why a lookup produced nothing, which is all the host is to be told of it.</summary>
    public static RealtimeRegisterLoaded<T> Failed(RealtimeRegisterFailure failure) =>
        new(null, null, RealtimeRegisterReply<T>.Refused(failure));

    /// <summary>
    /// Returned rather than thrown so that both getters can use it after ?? as a throw expression.
    /// </summary>
    private static InvalidOperationException NothingLoaded() =>
        new("The read failed, so there is nothing loaded.");
}
