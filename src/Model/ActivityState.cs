/*
 * Holds recorded activity entries and pauses, and builds a report from them. CreateReport merges
 * all pause measures once, then groups entries by actor group and collects each group's commands,
 * execution and packaging subjects without duplicates. For each observation type, the track
 * measures are merged together with the pauses and reduced to an aggregate, and each kept group
 * becomes one summary in the report.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Valnovan.Monitoring.Agent.Collections;
using static System.StringComparison;

namespace Valnovan.Monitoring.Agent.Model;

using Measures = List<ActivityMeasure>;

public record ActivityState
{
    /// <summary>
    /// Each entry pairs an actor, whose Group decides which report summary it lands in, with an
    /// acquisition that holds track measures for each observation type.
    /// </summary>
    public RecordList<ActivityEntry<ActivityActor, ActivityAcquisition<Measures>>> Entries { get; init; } = [];
    /// <summary>
    /// Pause measures are keyed by pauser, but CreateReport uses only the values and merges them
    /// across all pausers.
    /// </summary>
    public RecordDictionary<ActivityPauser, Measures> Pauses { get; init; } = [];

    /// <summary>
    /// A null execution or packaging filter keeps every subject, because the null-conditional call
    /// yields null, which is not equal to false. With workers false, a group whose only aggregate
    /// is the worker type is left out.
    /// </summary>
    public ActivityReport CreateReport(
        bool workers = false,
        Func<ExecutionSubject, bool>? execution = null,
        Func<PackagingSubject, bool>? packaging = null)
    {
        var pauses = ActivityMeasure.Union(Pauses.Values.SelectMany(m => m));

        // Observation types whose merged measures are empty are skipped, so measures[0] and
        // measures[^1] always exist. Extent sums section lengths, e.g. sections of 2h and 30min give
        // 2h30min. Actors counts track values per type across the group's entries, not distinct
        // actors. Groups without any aggregates are dropped even when workers is true.
        var summaries = Entries
            .GroupBy(e => e.Actor.Group, e => e.Acquisition)
            .Select(g => (
                g,
                summary: new ActivitySummary
                {
                    Commands = g.SelectMany(e => e.Commands).ToHashSet().AsRecord(),
                    Execution = g.SelectMany(e => e.Execution).Where(e => execution?.Invoke(e) != false).ToHashSet().AsRecord(),
                    Packaging = g.SelectMany(e => e.Packaging).Where(p => packaging?.Invoke(p) != false).ToHashSet().AsRecord(),
                    Aggregates = g.Select(e => e.Tracks)
                        .SelectMany(tracks => tracks)
                        .GroupBy(track => track.Key, track => track.Value)
                        .Select(tracks => new
                        {
                            tracks,
                            measures = ActivityMeasure.Union(tracks.SelectMany(m => m), pauses),
                        })
                        .Where(a => a.measures.Count > 0)
                        .Select(a => new
                        {
                            a.tracks,
                            aggregate = new ActivityAggregate(a.measures[0].Start, a.measures[^1].End)
                            {
                                Extent = a.measures.Aggregate(TimeSpan.Zero, (e, m) => e + (m.End - m.Start)),
                                Sections = (uint)a.measures.Count,
                                Actors = (uint)a.tracks.Count(),
                            },
                        })
                        .Select(a => (Tag: a.tracks.Key, a.aggregate))
                        .ToDictionary(e => e.Tag, e => e.aggregate)
                        .AsRecord(),
                })
            )
            .Where(a => a.summary.Aggregates.Keys.Any(i => workers || i != ActivityObservation.Worker))
            .ToDictionary(e => e.g.Key, e => e.summary);

        // The report carries only the summaries, keyed by actor group.
        return new ActivityReport()
        {
            Summaries = summaries.AsRecord(),
        };
    }
}
