using Valnovan.Monitoring.Agent.Collections;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// A diff against a reference that keeps whole items: what was added, what changed and what went.
/// </summary>
public sealed record ExpandedFrame<T>
{
    public required T Additions { get; init; }
    public required T Updates { get; init; }
    public required T Removals { get; init; }
}

public static class ExpandedFrame
{
    /// <summary>
    /// Additions hold ids found only in current, updates the ids whose item differs (with the current
    /// item), removals the ids found only in the reference (with the reference item). Example:
    /// reference {a:1, b:2, d:5} and current {a:1, b:3, c:4} give additions {c:4}, updates {b:3} and
    /// removals {d:5}.
    /// </summary>
    public static ExpandedFrame<RecordDictionary<TId, TItem>> CreateExpandedFrame<TId, TItem>(
        this RecordDictionary<TId, TItem> current,
        RecordDictionary<TId, TItem> reference)
        where TId : IEquatable<TId>
        where TItem : IEquatable<TItem>
    {
        var additions = new Dictionary<TId, TItem>();
        var updates = new Dictionary<TId, TItem>();

        foreach (var (id, item) in current)
        {
            if (!reference.TryGetValue(id, out var referenceItem))
                additions[id] = item;
            else if (!item.Equals(referenceItem))
                updates[id] = item;
        }

        var removals = reference
            .Where(e => !current.ContainsKey(e.Key))
            .ToDictionary(e => e.Key, e => e.Value);

        return new ExpandedFrame<RecordDictionary<TId, TItem>>
        {
            Additions = additions.AsRecord(),
            Updates = updates.AsRecord(),
            Removals = removals.AsRecord(),
        };
    }
}
