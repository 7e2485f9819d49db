// Stand-in for the hosting panel's SDK (Hostpanel.Sdk): only what the plug-in uses.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Results;

/// <summary>An operation that answers with a value: its outcome, the value, or the reason it was refused.</summary>
public sealed class ValueResult<TValue, TReason> where TReason : struct, Enum
{
    private ValueResult(ResultOutcome outcome, TValue? value = default, TReason? reason = null)
    {
        Outcome = outcome;
        Value = value;
        Reason = reason;
    }

    public ResultOutcome Outcome { get; }

    public TValue? Value { get; }

    public TReason? Reason { get; }

    public static ValueResult<TValue, TReason> Done(TValue value) => new(ResultOutcome.Done, value);

    public static ValueResult<TValue, TReason> AlreadyDone(TValue value) => new(ResultOutcome.AlreadyDone, value);

    public static ValueResult<TValue, TReason> NotFound() => new(ResultOutcome.NotFound);

    public static ValueResult<TValue, TReason> NotSupported() => new(ResultOutcome.NotSupported);

    public static ValueResult<TValue, TReason> Refused(TReason reason) => new(ResultOutcome.Refused, reason: reason);
}

/// <summary>An operation that answers with no value: its outcome, or the reason it was refused.</summary>
public sealed class OperationResult<TReason> where TReason : struct, Enum
{
    private OperationResult(ResultOutcome outcome, TReason? reason = null)
    {
        Outcome = outcome;
        Reason = reason;
    }

    public ResultOutcome Outcome { get; }

    public TReason? Reason { get; }

    public static OperationResult<TReason> Done() => new(ResultOutcome.Done);

    public static OperationResult<TReason> AlreadyDone() => new(ResultOutcome.AlreadyDone);

    public static OperationResult<TReason> NotFound() => new(ResultOutcome.NotFound);

    public static OperationResult<TReason> Refused(TReason reason) => new(ResultOutcome.Refused, reason);
}
