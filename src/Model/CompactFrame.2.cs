/*
 * Computes the difference between a current and a reference keyed collection and packages it as a
 * CompactFrame of updates and removals. The flat overload reports changed or new values and the
 * set of vanished keys. The nested overloads hand each item pair to a caller-supplied framer and
 * keep only non-empty results, keyed per item. Results are gathered in a private Envelope and
 * wrapped as records at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Valnovan.Monitoring.Agent.Collections;

namespace Valnovan.Monitoring.Agent.Model;

public sealed record CompactFrame<TUpdates, TRemovals>
{
    private TUpdates _updates;
    private TRemovals _removals;

    public required TUpdates Updates
    {
        get => _updates;
        init => _updates = value;
    }

    public required TRemovals Removals
    {
        get => _removals;
        init => _removals = value;
    }

    public CompactFrame()
    {
    }

    /// <summary>
    /// Tells the compiler that this copy constructor, used by with-expressions, sets both required
    /// members.
    /// </summary>
    [SetsRequiredMembers]
    private CompactFrame(CompactFrame<TUpdates, TRemovals> original)
    {
        _updates = original._updates;
        _removals = original._removals;
    }
}

public static class CompactFrame
{
    /// <summary>
    /// The empty parameter list lets the field initializers run on new(), while a default-created
    /// Envelope would hold null dictionaries.
    /// </summary>
    private record struct Envelope<TId, TItem, TReference>()
        where TId : IEquatable<TId>
        where TItem : IEquatable<TItem>
        where TReference : IEquatable<TReference>, new()
    {
        public Dictionary<TId, TItem> updates = [];
        public Dictionary<TId, TReference> removals = [];
    }

    public static
    CompactFrame<RecordDictionary<TId, TItem>, RecordSet<TId>> CreateCompactFrame<TId, TItem>(
        this RecordDictionary<TId, TItem> current,
        RecordDictionary<TId, TItem> reference)

        where TId : IEquatable<TId>
        where TItem : IEquatable<TItem>
    {
        var updates = new Dictionary<TId, TItem>();
        // Starts with every reference key, and the keys still present after the loop are the
        // removals. Example: reference {a:1, b:2, d:5} and current {a:1, b:3, c:4} give updates
        // {b:3, c:4} and removals {d}.
        var remaining = new HashSet<TId>(reference.Keys);

        foreach (var (id, item) in current)
        {
            remaining.Remove(id);

            if (!reference.TryGetValue(id, out var existing) ||
                !item.Equals(existing))
            {
                updates[id] = item;
            }
        }

        return new()
        {
            Updates = updates.AsRecord(),
            Removals = remaining.AsRecord(),
        };
    }

    /// <summary>
    /// Uses a freshly constructed TItem as the blank value that each item's updates are compared
    /// against.
    /// </summary>
    public static
    CompactFrame<RecordDictionary<TId, TItem>, RecordDictionary<TId, TReference>> CreateCompactFrame<TId, TItem, TReference>(
        this RecordDictionary<TId, TItem> current,
        RecordDictionary<TId, TItem> reference,
        Func<TItem, TItem, CompactFrame<TItem, TReference>> framer)

        where TId : IEquatable<TId>
        where TItem : IEquatable<TItem>, new()
        where TReference : IEquatable<TReference>, new()
        => CreateCompactFrame(current, reference, framer, _ => new());

    public static
    CompactFrame<RecordDictionary<TId, TItem>, RecordDictionary<TId, TReference>> CreateCompactFrame<TId, TItem, TReference>(
        this RecordDictionary<TId, TItem> current,
        RecordDictionary<TId, TItem> reference,
        Func<TItem, TItem, CompactFrame<TItem, TReference>> framer,
        Func<TItem, TItem> empty)

        where TId : IEquatable<TId>
        where TItem : IEquatable<TItem>
        where TReference : IEquatable<TReference>, new()
    {
        Envelope<TId, TItem, TReference> envelope = new();

        foreach (var (id, item) in current)
        {
            var next = empty(item);

            // An item with no reference counterpart is framed against its blank, so all of its
            // content counts as new.
            Merge(
                id,
                framer(item, reference.TryGetValue(id, out var prior) ? prior : next),
                next,
                ref envelope);
        }

        foreach (var (id, item) in reference)
        {
            if (current.ContainsKey(id))
                continue;

            var next = empty(item);

            // Items present only in the reference are framed from the item to a blank, so their
            // content comes back as nested removals under the same id.
            Merge(
                id,
                framer(next, item),
                next,
                ref envelope);
        }

        return new()
        {
            Updates = envelope.updates.AsRecord(),
            Removals = envelope.removals.AsRecord(),
        };

        static void Merge(
            TId id,
            CompactFrame<TItem, TReference> frame,
            TItem blank,
            ref Envelope<TId, TItem, TReference> target)
        {
            // Skips empty results: an unchanged item produces blank updates and default removals,
            // so it appears in neither dictionary.
            if (!frame.Updates.Equals(blank))
            {
                target.updates[id] = frame.Updates;
            }

            if (!frame.Removals.Equals(new TReference()))
            {
                target.removals[id] = frame.Removals;
            }
        }
    }
}
