/*
 * Summarises activity over a time range, with totals for extent, sections and actors supplied
 * through initializers.
 */
using System;

namespace Valnovan.Monitoring.Agent.Model;

public record ActivityAggregate
{
    public DateTimeOffset Earliest { get; }
    public DateTimeOffset Latest { get; }
    public TimeSpan Extent { get; init; }
    public uint Sections { get; init; }
    public uint Actors { get; init; }

    public ActivityAggregate(DateTimeOffset earliest, DateTimeOffset latest)
    {
        // Equal instants are accepted, giving a zero-length range; only a reversed range throws.
        if (earliest > latest)
            throw new ArgumentOutOfRangeException();
        Earliest = earliest;
        Latest = latest;
    }
}
