using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>
///     What a call the plugin makes hands back: the value it was after, or its refusal.
///     <see cref="Failure" /> tells which one applies.
/// </summary>
/// <typeparam name="T">What an answered call produces.</typeparam>
internal sealed class RealtimeRegisterReply<T> where T : class
{
    /// <summary>
    /// Exactly one of _value and Failure is set, because the only two factories each pass null for
    /// the other.
    /// </summary>
    private readonly T? _value;

    private RealtimeRegisterReply(T? value, RealtimeRegisterFailure? failure)
    {
        _value = value;
        Failure = failure;
    }

    /// <summary>What the refusal means; <see langword="null" /> when the call answered.</summary>
    public RealtimeRegisterFailure? Failure { get; }

    /// <summary>What the call read — present only when it answered.</summary>
    /// <exception cref="InvalidOperationException">The call was refused, and there is nothing to read.</exception>
    public T Value => _value ?? throw new InvalidOperationException("A refused call read nothing.");

    /// <summary>
    /// A non-null Failure, not a null value, is what marks a refusal. Callers test Failure before
    /// reading Value.
    /// </summary>
    public static RealtimeRegisterReply<T> Answered(T value) => new(value, null);

    /// <summary>
    /// Value throws on a reply built here, so the refusal must be checked first.
    /// </summary>
    public static RealtimeRegisterReply<T> Refused(RealtimeRegisterFailure failure) => new(null, failure);
}

/// <summary>What a call that produces no value hands back: acceptance, or its refusal.</summary>
internal sealed class RealtimeRegisterReply
{
    private RealtimeRegisterReply(RealtimeRegisterFailure? failure) => Failure = failure;

    /// <summary>What the refusal means; <see langword="null" /> when the call answered.</summary>
    public RealtimeRegisterFailure? Failure { get; }

    /// <summary>The call answered.</summary>
    public static readonly RealtimeRegisterReply Accepted = new(null);

    /// <summary>
    /// The answered case carries no data, so the single shared Accepted instance serves every
    /// acceptance.
    /// </summary>
    public static RealtimeRegisterReply Refused(RealtimeRegisterFailure failure) => new(failure);
}
