using System.Linq;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>
///     The words the domain service speaks: the transfer lock, and which half of a transfer's lifecycle a process
///     is in.
/// </summary>
internal static class RealtimeRegisterStatusWords
{
    /// <summary>EPP's word for a domain locked against transfer.</summary>
    public const string ClientTransferProhibited = "CLIENT_TRANSFER_PROHIBITED";

    /// <summary>The provider's word for an inbound transfer in progress.</summary>
    public const string PendingTransfer = "PENDING_TRANSFER";

    /// <summary>The provider's word for an outbound transfer awaiting validation.</summary>
    public const string PendingValidation = "PENDING_VALIDATION";

    /// <summary>The provider's word for a transfer that arrived.</summary>
    private const string TransferCompleted = "completed";

    /// <summary>The provider's words for a transfer that ended without arriving.</summary>
    private static readonly string[] TransferEnded = ["cancelled", "rejected", "failed"];

    /// <summary>Whether a status list carries the transfer lock.</summary>
    public static bool IsLocked(IReadOnlyList<string> statuses) =>
        statuses.Contains(ClientTransferProhibited, StringComparer.Ordinal);

    /// <summary>Whether a status list carries either half of a transfer waiting for something to happen.</summary>
    public static bool IsPending(IReadOnlyList<string> statuses) =>
        statuses.Any(status => status is PendingTransfer or PendingValidation);

    /// <summary>The same status list with the transfer lock set or clear, the other words kept as they were.</summary>
    public static IReadOnlyList<string> WithLock(IReadOnlyList<string> statuses, bool locked)
    {
        // Every copy of the lock word is removed first. The result then holds at most one,
        // whatever the input held.
        var result = statuses.Where(status => status != ClientTransferProhibited).ToList();
        if (locked)
        {
            // The lock word goes to the end: ["A", lock, "B"] with locked true gives ["A", "B",
            // lock]. The other words keep their order.
            result.Add(ClientTransferProhibited);
        }

        // A new list is always returned and the input list is left unchanged.
        return result;
    }

    /// <summary>The part of a process a status word stands for, as the service takes it.</summary>
    public static RealtimeRegisterTransferState TransferStateOf(string status) =>
        status switch
        {
            TransferCompleted => RealtimeRegisterTransferState.Completed,
            _ when TransferEnded.Contains(status, StringComparer.Ordinal) => RealtimeRegisterTransferState.Ended,
            _ => RealtimeRegisterTransferState.Pending,
        };
}
