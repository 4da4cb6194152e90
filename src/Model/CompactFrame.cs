/*
 * Computes the difference between a current and a reference keyed collection as a pair of updates
 * and removals. The two-type overload compares whole items. The nested overloads ask a
 * caller-supplied framer for a per-item frame and keep only the parts that differ from an empty
 * value, so unchanged ids drop out of the result. The new()-constrained overload builds that empty
 * value with the default constructor.
 */
using System.Diagnostics.CodeAnalysis;
using Valnovan.Monitoring.Agent.Collections;

namespace Valnovan.Monitoring.Agent.Model;

public sealed record CompactFrame<TUpdates, TRemovals>
{
    public required TUpdates Updates { get; init; }
    public required TRemovals Removals { get; init; }
}

public static class CompactFrame
{
    public static CompactFrame<RecordDictionary<TId, TItem>, RecordSet<TId>>
        CreateCompactFrame<TId, TItem>(
            this RecordDictionary<TId, TItem> current,
            RecordDictionary<TId, TItem> reference)
        where TId : IEquatable<TId>
        where TItem : IEquatable<TItem>
    {
        var updates = new Dictionary<TId, TItem>();
        // Starts with every reference key and is pruned as current keys are seen, so whatever
        // remains exists only in reference. Example: reference {a:1, b:2} and current {a:1, c:3}
        // give updates {c:3} and removals {b}.
        var removals = new HashSet<TId>(reference.Keys);

        foreach (var (id, item) in current)
        {
            removals.Remove(id);

            // An equal item is skipped. A new id or a changed value falls through to updates.
            if (reference.TryGetValue(id, out var referenceItem)
                && item.Equals(referenceItem)) continue;

            updates[id] = item;
        }

        return new CompactFrame<RecordDictionary<TId, TItem>, RecordSet<TId>>
        {
            Updates = updates.AsRecord(),
            Removals = removals.AsRecord(),
        };
    }

    public static CompactFrame<RecordDictionary<TId, TItem>, RecordDictionary<TId, TReference>>
        CreateCompactFrame<TId, TItem, TReference>(
            this RecordDictionary<TId, TItem> current,
            RecordDictionary<TId, TItem> reference,
            Func<TItem, TItem, CompactFrame<TItem, TReference>> framer)
        where TId : IEquatable<TId>
        where TItem : IEquatable<TItem>, new()
        where TReference : IEquatable<TReference>, new()
    {
        return current.CreateCompactFrame(
            reference,
            framer: framer,
            empty: _ => new TItem());
    }

    public static CompactFrame<RecordDictionary<TId, TItem>, RecordDictionary<TId, TReference>>
        CreateCompactFrame<TId, TItem, TReference>(
            this RecordDictionary<TId, TItem> current,
            RecordDictionary<TId, TItem> reference,
            Func<TItem, TItem, CompactFrame<TItem, TReference>> framer,
            Func<TItem, TItem> empty)
        where TId : IEquatable<TId>
        where TItem : IEquatable<TItem>
        where TReference : IEquatable<TReference>, new()
    {
        var updates = new Dictionary<TId, TItem>();
        var removals = new Dictionary<TId, TReference>();

        void AddFrameEntry(TId id, 
            CompactFrame<TItem, TReference> frame,
            TItem empty)
        {
            // Both checks rely on the types' Equals, so an update equal to the empty item, or a
            // removal equal to a fresh TReference, adds no entry.
            if (!frame.Updates.Equals(empty))
                updates[id] = frame.Updates;
            if (!frame.Removals.Equals(new TReference()))
                removals[id] = frame.Removals;
        }

        foreach (var (id, currentItem) in current)
        {
            // The empty function receives the item itself, so the empty value can be built from
            // it.
            var emptyItem = empty(currentItem);

            // A new id is framed against the empty item, so all of its content lands in updates.
            if (!reference.TryGetValue(id, out var referenceItem))
            {
                referenceItem = emptyItem;
            }

            var frame = framer(currentItem, referenceItem);

            AddFrameEntry(id, frame, emptyItem);
        }

        // Preserve removals

        foreach (var (id, referenceItem) in reference)
        {
            if (current.ContainsKey(id)) continue;

            var emptyItem = empty(referenceItem);
            // Framing the empty item against the reference item puts the whole reference item in
            // the removals part for an id that is gone from current.
            var frame = framer(emptyItem, referenceItem);

            AddFrameEntry(id, frame, emptyItem);
        }

        return new CompactFrame<RecordDictionary<TId, TItem>, RecordDictionary<TId, TReference>>
        {
            Updates = updates.AsRecord(),
            Removals = removals.AsRecord(),
        };
    }
}
