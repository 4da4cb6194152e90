namespace Valnovan.Monitoring.Agent.Collections;

/// <summary>
/// A dictionary that compares by content: equal when it holds the same keys with equal values, so a
/// record holding one compares by content too. It reads and writes as a JSON object.
/// </summary>
public sealed class RecordDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IEquatable<RecordDictionary<TKey, TValue>>
    where TKey : notnull
{
    public RecordDictionary()
    {
    }

    public RecordDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary, (dictionary as Dictionary<TKey, TValue>)?.Comparer)
    {
    }

    public bool Equals(RecordDictionary<TKey, TValue>? other)
    {
        if (ReferenceEquals(this, other)) return true;
        if (other is null || other.Count != Count) return false;

        var comparer = EqualityComparer<TValue>.Default;
        foreach (var (key, value) in this)
        {
            if (!other.TryGetValue(key, out var otherValue) || !comparer.Equals(value, otherValue)) return false;
        }
        return true;
    }

    public override bool Equals(object? obj) => Equals(obj as RecordDictionary<TKey, TValue>);

    /// <summary>
    /// Combined without regard to order, as the entries of a dictionary have none.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = 0;
        foreach (var (key, value) in this) hash ^= HashCode.Combine(Comparer.GetHashCode(key), value);
        return hash;
    }
}

/// <summary>
/// A set that compares by content: equal when it holds the same members. It reads and writes as a
/// JSON array.
/// </summary>
public sealed class RecordSet<T> : HashSet<T>, IEquatable<RecordSet<T>>
{
    public RecordSet()
    {
    }

    public RecordSet(IEnumerable<T> items) : base(items, (items as HashSet<T>)?.Comparer)
    {
    }

    public bool Equals(RecordSet<T>? other) => ReferenceEquals(this, other) || (other is not null && other.Count == Count && SetEquals(other));

    public override bool Equals(object? obj) => Equals(obj as RecordSet<T>);

    public override int GetHashCode()
    {
        var hash = 0;
        foreach (var item in this) hash ^= item is null ? 0 : Comparer.GetHashCode(item);
        return hash;
    }
}

/// <summary>
/// A list that compares by content: equal when it holds equal items in the same order. It reads and
/// writes as a JSON array.
/// </summary>
public sealed class RecordList<T> : List<T>, IEquatable<RecordList<T>>
{
    public RecordList()
    {
    }

    public RecordList(IEnumerable<T> items) : base(items)
    {
    }

    public bool Equals(RecordList<T>? other) => ReferenceEquals(this, other) || (other is not null && this.SequenceEqual(other));

    public override bool Equals(object? obj) => Equals(obj as RecordList<T>);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var item in this) hash.Add(item);
        return hash.ToHashCode();
    }
}

public static class RecordCollection
{
    /// <summary>
    /// Runs the creation of a record collection for the serializer; the JSON context routes every
    /// record list, set and dictionary it reads through here.
    /// </summary>
    public static object ExecuteSerializationOperation(Func<object> operation) => operation();

    /// <summary>A record copy of the dictionary, keeping its key comparer.</summary>
    public static RecordDictionary<TKey, TValue> AsRecord<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        where TKey : notnull
        => new(dictionary);

    /// <summary>A record copy of the set, keeping its comparer.</summary>
    public static RecordSet<T> AsRecord<T>(this HashSet<T> set) => new(set);

    /// <summary>A record copy of the list.</summary>
    public static RecordList<T> AsRecord<T>(this List<T> list) => new(list);

    /// <summary>
    /// Maps every entry into a list, then removes the entries whose value meets the predicate.
    /// </summary>
    public static List<TResult> Transfer<TKey, TValue, TResult>(this Dictionary<TKey, TValue> dictionary, Func<TKey, TValue, TResult> map, Func<TValue, bool> remove)
        where TKey : notnull
    {
        var result = dictionary.Select(e => map(e.Key, e.Value)).ToList();
        RemoveWhere(dictionary, remove);
        return result;
    }

    /// <summary>
    /// Maps every value into a dictionary under the same key, then removes the entries whose value
    /// meets the predicate.
    /// </summary>
    public static Dictionary<TKey, TResult> Transfer<TKey, TValue, TResult>(this Dictionary<TKey, TValue> dictionary, Func<TValue, TResult> map, Func<TValue, bool> remove)
        where TKey : notnull
    {
        var result = dictionary.ToDictionary(e => e.Key, e => map(e.Value), dictionary.Comparer);
        RemoveWhere(dictionary, remove);
        return result;
    }

    private static void RemoveWhere<TKey, TValue>(Dictionary<TKey, TValue> dictionary, Func<TValue, bool> remove)
        where TKey : notnull
    {
        foreach (var key in dictionary.Where(e => remove(e.Value)).Select(e => e.Key).ToList()) dictionary.Remove(key);
    }
}
